/*
 * Installs the telemetry export script by reading the bundled SHTelemetry.lua, replacing its
 * default port line with the configured UDPPort, and writing the result to two hook folders under
 * Saved Games. Install status rebuilds the same content and reports Installed only when both files
 * exist and match it exactly. A change of UDPPort therefore makes the game show as not installed
 * until ConfigureGame writes the files again.
 */
using GameReaderCommon;
using System;
using System.IO;
using System.Threading.Tasks;
using TaltaZa.Shell;

namespace GSIReader.FlightSimulator
{
    public class DCSInstallManager : GameInstallManagerBase, IGameInstallManager
    {

        public System.Threading.Tasks.Task<bool> ConfigureGame()
        {
            var content = GetGenerateContent();
            foreach (var telemetryPath in new string[]{ TelemetryPath(), TelemetryPath2() })
            {
                // Creates the hooks folder first so the write cannot fail on a missing directory;
                // an existing script is overwritten.
                Directory.CreateDirectory(Path.GetDirectoryName(telemetryPath));
                File.WriteAllText(telemetryPath, content);
            }
            return Task.FromResult(true);
        }

        public GameInstallStatus GetInstallStatus()
        {
            var content = GetGenerateContent();
            foreach (var telemetryPath in new string[] { TelemetryPath(), TelemetryPath2() })
            {
                if (!File.Exists(telemetryPath)) return GameInstallStatus.NotInstalled;
                // Any difference from the generated text, including a different port, counts as
                // not installed.
                if (File.ReadAllText(telemetryPath) != content) return GameInstallStatus.NotInstalled;
            }
            return GameInstallStatus.Installed;
        }

        private string GetGenerateContent()
        {
            // Only this exact assignment text is replaced; with UDPPort 10030 it becomes
            // SHTelemetry.TelemetryPort = 10030, and a template without that text is written
            // unchanged.
            return File.ReadAllText(SourcePath()).Replace("SHTelemetry.TelemetryPort = 10025", $"SHTelemetry.TelemetryPort = {UDPPort}");
        }

        protected virtual string TelemetryPath()
        {
            return Path.Combine(KnownFolders.GetSavedGamesPath(), @"DCS\Scripts\hooks\SHTelemetry.lua");
        }

        protected virtual string TelemetryPath2()
        {
            return Path.Combine(KnownFolders.GetSavedGamesPath(), @"DCS.openbeta\Scripts\hooks\SHTelemetry.lua");
        }

        protected virtual string SourcePath()
        {
            // Relative path, resolved against the process's current directory.
            return Path.Combine(@"_Addons\GamePlugins\DCS\SHTelemetry.lua");
        }
    }
}
