using GameReaderCommon;

namespace GSIReader.FarmingSimulator
{
    /// <summary>
    /// Farming Simulator 25: only its install pack differs; reading comes from
    /// FarmingSimulatorManager.
    /// </summary>
    [GamePakInstallManager(@"_Addons\GamePlugins\FarmingSimulator25\install.pak")]
    public class FarmingSimulatorManager25Manager : FarmingSimulatorManager
    {
    }
}
