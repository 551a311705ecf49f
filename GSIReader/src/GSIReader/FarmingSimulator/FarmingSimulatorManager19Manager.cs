/*
 * Farming Simulator 19 manager: inherits all behavior and adds only its install package.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using TaltaZa;

namespace GSIReader.FarmingSimulator;

[GamePakInstallManager(@"_Addons\GamePlugins\FarmingSimulator19\install.pak")]
public class FarmingSimulatorManager19Manager : FarmingSimulatorManager
{
}
