/*
 * Provides an ACC manager variant that always reports spectator mode as on.
 */
using GameReaderCommon;

namespace ACSharedMemory
{
    [GameInstallManager(typeof(ACCInstallManager))]
    public class ACCSpectatorManager : ACCManager
    {
        public override bool SpectatorMode => true;
    }
}
