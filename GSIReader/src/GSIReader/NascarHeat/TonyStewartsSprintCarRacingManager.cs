/*
 * Reuses NascarHeat4Manager unchanged, with the same install manager.
 */
using GameReaderCommon;

namespace GSIReader.NascarHeat
{
    [GameInstallManager(typeof(NascarHeatInstallManager))]
    public class TonyStewartsSprintCarRacingManager : NascarHeat4Manager
    {
    }
}
