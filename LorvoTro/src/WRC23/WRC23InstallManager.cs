/*
 * Sets up and checks the game's UDP telemetry output by editing its JSON config under the user's
 * Documents folder and placing a packet definition file beside it. ConfigureGame adds or rewrites
 * five session packet entries through AddOrUpdatePacket, saves the config, then copies the
 * definition from the addon folder. GetInstallStatus checks the same things: NotInstalled without
 * the config, NeedUpdate if the copied definition is missing or differs from the source, and
 * otherwise CheckForPacket must find each of the five entries. Both methods use the same port and
 * frequency pairs, so a change on one side must be made on the other.
 */
using GameReaderCommon;
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using static System.Environment;

namespace LorvoTro.WRC23
{
    class WRC23InstallManager : GameInstallManagerBase, IGameInstallManager
    {
        /// <summary>
        /// If this file is absent, ConfigureGame returns false and GetInstallStatus reports
        /// NotInstalled.
        /// </summary>
        private string configPath = Path.Combine(System.Environment.GetFolderPath(SpecialFolder.Personal), @"My Games\WRC\telemetry\config.json");
        private string defPath = Path.Combine(System.Environment.GetFolderPath(SpecialFolder.Personal), @"My Games\WRC\telemetry\udp\wrc_simhub.json");
        /// <summary>
        /// Relative path, so it is resolved against the process working directory.
        /// </summary>
        private string sourceDefPath = @"_Addons\GamePlugins\EAWRC23\WRC\telemetry\udp\wrc_simhub.json";

        public Task<bool> ConfigureGame()
        {
            if (File.Exists(configPath))
            {
                // Load and edit config.json:
                dynamic config = JObject.Parse(File.ReadAllText(configPath));

                // session_update goes to UDPPort with frequencyHz -1, the other four to UDPPort +
                // 1 with 0; with UDPPort 5000, update uses 5000 and the rest 5001.
                AddOrUpdatePacket(config, "wrc_simhub", "session_start", this.UDPPort + 1, 0);
                AddOrUpdatePacket(config, "wrc_simhub", "session_update", this.UDPPort, -1);
                AddOrUpdatePacket(config, "wrc_simhub", "session_end", this.UDPPort + 1, 0);
                AddOrUpdatePacket(config, "wrc_simhub", "session_pause", this.UDPPort + 1, 0);
                AddOrUpdatePacket(config, "wrc_simhub", "session_resume", this.UDPPort + 1, 0);

                // Write the file:
                File.WriteAllText(configPath, JsonConvert.SerializeObject(config, Formatting.Indented));

                // Copy wrc_simhub.json to UDP folder
                Directory.CreateDirectory(Path.GetDirectoryName(defPath));
                // Overwrite is allowed so an old copy is replaced, which the text comparison in
                // GetInstallStatus relies on.
                File.Copy(sourceDefPath, defPath, true);

                return Task.FromResult(true);
            }
            else
                return Task.FromResult(false);
        }

        public GameInstallStatus GetInstallStatus()
        {
            //Check game config:
            if (!File.Exists(configPath))
                return GameInstallStatus.NotInstalled;

            if (!File.Exists(defPath))
                return GameInstallStatus.NeedUpdate;

            // Exact text comparison, so any difference, even whitespace, reports NeedUpdate.
            if (File.ReadAllText(defPath) != File.ReadAllText(sourceDefPath))
                return GameInstallStatus.NeedUpdate;

            dynamic config = JObject.Parse(File.ReadAllText(configPath));
            // The && chain stops checking further packets once one is not found.
            bool bConfigured = true;

            // Session start...
            bConfigured = bConfigured && CheckForPacket(config, "wrc_simhub", "session_start", this.UDPPort + 1, 0);

            //Session update...
            bConfigured = bConfigured && CheckForPacket(config, "wrc_simhub", "session_update", this.UDPPort, -1);

            //Session end
            bConfigured = bConfigured && CheckForPacket(config, "wrc_simhub", "session_end", this.UDPPort + 1, 0);

            //Session pause
            bConfigured = bConfigured && CheckForPacket(config, "wrc_simhub", "session_pause", this.UDPPort + 1, 0);

            //Session resume
            bConfigured = bConfigured && CheckForPacket(config, "wrc_simhub", "session_resume", this.UDPPort + 1, 0);

            return bConfigured == true ? GameInstallStatus.Installed : GameInstallStatus.NeedUpdate;
        }

        /// <summary>
        /// Finds the first entry in udp.packets whose structure and packet match, or appends a new
        /// one, then sets ip, port, frequency and enabled on it, overwriting old values. A config
        /// without a "udp" key is left unchanged.
        /// </summary>
        public bool AddOrUpdatePacket(dynamic config, string structure, string packet, int port, int frequencyHz)
        {
            bool bRet = false;

            if (config.ContainsKey("udp"))
            {
                var udp = config["udp"];
                dynamic packets = udp["packets"];

                dynamic session_start_packet = null;
                for (int i = 0; i < packets.Count; i++)
                {
                    bRet = (packets[i]["structure"].Value == structure && packets[i]["packet"].Value == packet);
                    if (bRet)
                    {
                        session_start_packet = packets[i];
                        break;
                    }

                }

                // No match, so a new entry gets only the two identity fields here; the shared
                // settings below apply to both cases.
                if(session_start_packet == null)
                {
                    session_start_packet = new JObject();
                    session_start_packet["structure"] = structure;
                    session_start_packet["packet"] = packet;

                    packets.Add(session_start_packet);
                }

                session_start_packet["ip"] = "127.0.0.1";
                session_start_packet["port"] = port;
                session_start_packet["frequencyHz"] = frequencyHz;
                session_start_packet["bEnabled"] = true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when one entry matches all six fields at once; a config without "udp"
        /// yields false.
        /// </summary>
        public bool CheckForPacket(dynamic config, string structure, string packet, int port, int frequencyHz)
        {
            bool bRet = false;

            if (config.ContainsKey("udp"))
            {
                var udp = config["udp"];
                dynamic packets = udp["packets"];

                for (int i = 0; i < packets.Count; i++)
                {
                    bRet = (packets[i]["structure"].Value == structure && packets[i]["packet"].Value == packet && packets[i]["ip"].Value == "127.0.0.1" && packets[i]["port"].Value == port && packets[i]["frequencyHz"].Value == frequencyHz && packets[i]["bEnabled"].Value == true);
                    if (bRet)
                        return true;

                }
            }
            return false;
        }

    }

}
