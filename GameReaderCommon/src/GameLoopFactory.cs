using GameReaderCommon;

namespace GameReaderCommon
{
    /// <summary>
    /// Factory for creating GameLoop instances
    /// </summary>
    public static class GameLoopFactory
    {
        /// <summary>
        /// Creates a new GameLoop instance
        /// </summary>
        public static IGameLoop CreateGameLoop()
        {
            // UseHighPrecision is read only at creation, so changing it later leaves existing
            // loops unchanged.
            return new GameLoop(UseHighPrecision);
        }

        public static bool UseHighPrecision { get; set; }
    }
}
