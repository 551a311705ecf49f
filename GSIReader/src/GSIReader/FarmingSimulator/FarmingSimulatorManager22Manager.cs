/*
 * Farming Simulator 22 manager with its install package, derived from
 * FarmingSimulatorManager25Manager.
 */
using GameReaderCommon;

namespace GSIReader.FarmingSimulator;

[GamePakInstallManager(@"_Addons\GamePlugins\FarmingSimulator22\install.pak")]
public class FarmingSimulatorManager22Manager : FarmingSimulatorManager25Manager
{
}
