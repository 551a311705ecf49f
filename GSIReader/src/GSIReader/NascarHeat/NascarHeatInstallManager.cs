/*
 * Installs the game pak for NASCAR Heat-family games and keeps a config file in the Steam install
 * folder that holds the UDP port. Configuring writes that file before running the base install.
 * The status check reports a wrong configuration when the file is missing or its text differs from
 * the port.
 */
using GameReaderCommon;
using System.IO;
using System.Threading.Tasks;

namespace GSIReader.NascarHeat {
    public class NascarHeatInstallManager : GamePakInstallManager {
        public NascarHeatInstallManager() : base(@"_Addons\GamePlugins\MonsterGames\install.pak") {

        }

        public async override Task<bool> ConfigureGame() {
            // Returns false without writing anything when the Steam path is empty or does not
            // exist.
            if (string.IsNullOrEmpty(SteamInstallPath) || !Directory.Exists(SteamInstallPath)) {
                return false;
            }
            File.WriteAllText(Path.Combine(SteamInstallPath, "SHTelemetryExporter.config"), UDPPort.ToString());
            return await base.ConfigureGame();
        }

        public override GameInstallStatus GetInstallStatus() {
            // The base status is computed first, but a missing folder or a config mismatch
            // overrides it.
            var result = base.GetInstallStatus();
            if (string.IsNullOrEmpty(SteamInstallPath) || !Directory.Exists(SteamInstallPath)) {
                return GameInstallStatus.NotInstalled;
            }
            if (File.Exists(Path.Combine(SteamInstallPath, "SHTelemetryExporter.config"))) {
                // The comparison is exact text: if UDPPort is 11080, the file must contain exactly
                // 11080, with no trailing newline.
                if (File.ReadAllText(Path.Combine(SteamInstallPath, "SHTelemetryExporter.config")) != UDPPort.ToString()) {
                    return GameInstallStatus.WrongConfiguration;
                }
            } else {
                return GameInstallStatus.WrongConfiguration;
            }
            return result;
        }
    }
}
