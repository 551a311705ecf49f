using GameReaderCommon;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace ACSharedMemory
{
    /// <summary>
    /// Turns on the game's broadcasting port: Config\broadcasting.json in the game's documents
    /// folder names the UDP port and the passwords that ACCManager connects with ("asd", no
    /// command password). The game writes that file as UTF-16.
    /// </summary>
    public class ACCInstallManager : GameInstallManagerBase, IGameInstallManager
    {
        /// <summary>
        /// GetInstallStatus compares the file against this value, so changing it makes existing
        /// configs report GameNotConfigured until ConfigureGame runs again.
        /// </summary>
        public const string ConnectionPassword = "asd";
        /// <summary>
        /// Written to the file but not checked by GetInstallStatus.
        /// </summary>
        public const string CommandPassword = "";

        public string ConfigFile { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Assetto Corsa Competizione", "Config", "broadcasting.json");

        /// <summary>
        /// Runs on a pool thread and never throws: any failure is logged and yields false. Keys
        /// other than the three set here are kept from the existing file.
        /// </summary>
        public Task<bool> ConfigureGame()
        {
            return Task.Run(() =>
            {
                try
                {
                    // A missing file starts from an empty object. A file that fails to parse
                    // throws here, and nothing is written.
                    var json = ReadConfig() ?? new JObject();
                    json["updListenerPort"] = UDPPort;
                    json["connectionPassword"] = ConnectionPassword;
                    json["commandPassword"] = CommandPassword;
                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                    // Encoding.Unicode writes UTF-16 LE with the FF FE BOM, which ReadConfig
                    // recognises.
                    File.WriteAllText(ConfigFile, json.ToString(), Encoding.Unicode);
                    return true;
                }
                catch (Exception ex)
                {
                    SimHub.Logging.Current.Error("Could not configure " + ConfigFile + " : " + ex);
                    return false;
                }
            });
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                // Two levels above the file is the game's documents folder. If it does not exist
                // the game counts as not detected, even when only Config is missing.
                if (!Directory.Exists(Path.GetDirectoryName(Path.GetDirectoryName(ConfigFile))))
                {
                    return GameInstallStatus.GameNotDetected;
                }
                var json = ReadConfig();
                if (json == null)
                {
                    return GameInstallStatus.GameNotConfigured;
                }
                // Only the port and connection password decide the result. A missing key gives
                // null, which never equals either value.
                return (int?)json["updListenerPort"] == UDPPort && (string)json["connectionPassword"] == ConnectionPassword
                    ? GameInstallStatus.GameConfigured
                    : GameInstallStatus.GameNotConfigured;
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
                return GameInstallStatus.GameDetectionError;
            }
        }

        /// <summary>
        /// Returns null only when the file is absent. Unparseable content throws to the caller.
        /// </summary>
        private JObject ReadConfig()
        {
            if (!File.Exists(ConfigFile))
            {
                return null;
            }
            // The BOM tells UTF-16 from UTF-8; without one the game's UTF-16 is assumed.
            var bytes = File.ReadAllBytes(ConfigFile);
            // A leading 0xEF skips the three UTF-8 BOM bytes (EF BB BF), and FF FE skips two.
            // Anything else is decoded whole as UTF-16 LE, so BOM-less UTF-8 is read as UTF-16
            // too.
            var text = bytes.Length >= 2 && bytes[0] == 0xEF ? Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3)
                : bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE ? Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2)
                : Encoding.Unicode.GetString(bytes);
            return JObject.Parse(text);
        }
    }
}
