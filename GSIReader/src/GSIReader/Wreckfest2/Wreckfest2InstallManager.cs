using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GameReaderCommon;
using Newtonsoft.Json.Linq;

namespace GSIReader.Wreckfest2
{
    public class Wreckfest2InstallManager : GameInstallManagerBase, IGameInstallManager
    {
        public Task<bool> ConfigureGame()
        {
            foreach (var configFile in GetConfigFiles())
            {
                SetConfigFile(configFile);
            }

            return Task.FromResult(true);
        }

        private void SetConfigFile(string configFile)
        {
            var config = JToken.Parse(File.ReadAllText(configFile));
            // Only the first "udp" entry is touched; if it is missing or not an object, the file
            // is still rewritten, with its content unchanged. Invalid JSON makes Parse throw out
            // of ConfigureGame.
            if (config["udp"]?.FirstOrDefault() is JObject nonFocusedUdp)
            {
                nonFocusedUdp["enabled"] = 1;
                nonFocusedUdp["ip"] = "127.0.0.1";
                // The port is written as a string because CheckConfigFile compares it as a string.
                nonFocusedUdp["port"] = UDPPort.ToString();
            }

            File.WriteAllText(configFile, config.ToString());
        }

        public GameInstallStatus GetInstallStatus()
        {
            var files = GetConfigFiles();
            // With no config files found, the game counts as not installed rather than not
            // configured.
            if (!files.Any())
            {
                return GameInstallStatus.NotInstalled;
            }

            foreach (var configFile in files)
            {
                // A single file that fails the check makes the whole status NotConfigured.
                if (!CheckConfigFile(configFile))
                {
                    return GameInstallStatus.NotConfigured;
                }
            }

            return GameInstallStatus.Installed;
        }

        private static List<string> GetConfigFiles()
        {
            var files = new List<string>();
            var gameRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "My Games",
                "Wreckfest 2");

            if (!Directory.Exists(gameRoot))
            {
                return files;
            }

            // Subfolders without the config file are skipped silently.
            foreach (var classDirectory in Directory.GetDirectories(gameRoot, "*", SearchOption.TopDirectoryOnly)) 
            {
                var configFile = Path.Combine(classDirectory, "savegame", "telemetry", "config.json");
                if (File.Exists(configFile))
                {
                    files.Add(configFile);
                }
            }

            return files;
        }

        private bool CheckConfigFile(string configFile)
        {
            try
            {
                var config = JToken.Parse(File.ReadAllText(configFile));
                var udp0 = config["udp"]?.FirstOrDefault();
                if (udp0 == null)
                {
                    return false;
                }

                // "enabled" must equal 1; a missing value counts as 0 and fails the check.
                var enabled = (udp0["enabled"]?.Value<int>() ?? 0) == 1;
                var ip = udp0["ip"]?.Value<string>();
                var port = udp0["port"]?.Value<string>();
                return enabled && ip == "127.0.0.1" && port == UDPPort.ToString();
            }
            catch
            {
                // A read or parse failure counts as not configured, so the status check itself
                // never throws for a bad file.
                return false;
            }
        }
    }
}
