using System;
using System.Timers;
using GameReaderCommon;

namespace GameReaderCommon {
    /// <summary>
    /// used when there is a platform specific that need to be overriden, this allowa for
    /// that all game readers to get this singleton in the future we could configure the change
    /// </summary>
    public static class GameLoopFactory {
       /// <summary>
       /// This must be assigned before CreateGameLoop is called, or the call throws
       /// NullReferenceException.
       /// </summary>
       internal static Func<IGameLoop> factory;

        internal static IGameLoop CreateGameLoop() {
            return factory();
        }

    }
}
