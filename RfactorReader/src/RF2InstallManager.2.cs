/*
 * Adds shared-memory plugin setup to the base pak install. After the base configuration succeeds,
 * it writes an enabled plugin entry into the player-level CustomPluginVariables.JSON under
 * SteamInstallPath. It writes the plugin-level file too only when ConfigureGlobal is true, which
 * it is not here unless a subclass overrides it. GetInstallStatus checks the same files in the
 * same way, so the status it reports follows what ConfigureGame writes.
 */
using System.IO;
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace RfactorReader
{
    public class RF2InstallManager : GamePakInstallManager
    {
        // Don't want to override StockCarRulesPlugin by default
        protected virtual bool ConfigureGlobal => false;

        public RF2InstallManager(string pakPath) : base(pakPath)
        {
            
        }

        public override async Task<bool> ConfigureGame()
        {
            // The JSON files are touched only when the base configuration returns true, and a
            // false from the base is passed straight back.
            if (await base.ConfigureGame())
            {
                Configure(getPLayerJsonPath());

                if (ConfigureGlobal)
                    Configure(getGlobalJsonPath());

                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing file and its folder are created as an empty object so the parse below has
        /// valid input. The whole object is parsed and rewritten, so other plugins' entries in the
        /// file are kept.
        /// </summary>
        private static void Configure(string path)
        {
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "{}");
            }

            if (File.Exists(path))
            {
                dynamic obj = JObject.Parse(File.ReadAllText(path));

                // If no entry on sharedmemory, create it with default values
                if (obj["rFactor2SharedMemoryMapPlugin64.dll"] == null)
                {
                    obj["rFactor2SharedMemoryMapPlugin64.dll"] = new JObject();
                    obj["rFactor2SharedMemoryMapPlugin64.dll"][" Enabled"] = 1;

                    obj["rFactor2SharedMemoryMapPlugin64.dll"]["DebugISIInternals"] = 0;
                    obj["rFactor2SharedMemoryMapPlugin64.dll"]["DebugOutputLevel"] = 0;
                    obj["rFactor2SharedMemoryMapPlugin64.dll"]["EnableStockCarRulesPlugin"] = 0;
                }
                else
                {
                    // Entry exists, just enable it
                    obj["rFactor2SharedMemoryMapPlugin64.dll"][" Enabled"] = 1;
                }

                // The whole file is rewritten with indented formatting, so its earlier layout is
                // not kept.
                File.WriteAllText(path, JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented));
            }
        }

        public string getPLayerJsonPath()
        {
            return Path.Combine(SteamInstallPath, @"UserData\player\CustomPluginVariables.JSON");
        }

        public string getGlobalJsonPath()
        {
            return Path.Combine(SteamInstallPath, @"Plugins\CustomPluginVariables.JSON");
        }

        public override GameInstallStatus GetInstallStatus()
        {
            var basicStatus = base.GetInstallStatus();
            // Checks run in order: base status, then the player file, then the global file only if
            // ConfigureGlobal is set. For example, with a Configured base, an enabled player entry
            // and ConfigureGlobal false, the result is Configured.
            if (basicStatus == GameInstallStatus.Configured)
            {
                var pstatus = ChckPath(getPLayerJsonPath());
                if (pstatus != GameInstallStatus.Configured)
                    return pstatus;

                if (ConfigureGlobal)
                {
                    var gstatus = ChckPath(getGlobalJsonPath());
                    return gstatus;
                }
                else
                    return pstatus;
            }
            return basicStatus;
        }

        /// <summary>
        /// A missing file, a missing plugin entry, or a flag other than 1 all give NotInstalled. A
        /// file that is not valid JSON makes JObject.Parse throw.
        /// </summary>
        static GameInstallStatus ChckPath(string path)
        {
            if (File.Exists(path))
            {
                dynamic obj = JObject.Parse(File.ReadAllText(path));

                // If there is an entry on sharedmemory, check that it is enabled
                if (obj["rFactor2SharedMemoryMapPlugin64.dll"] != null)
                {
                    if (obj["rFactor2SharedMemoryMapPlugin64.dll"]?[" Enabled"] == 1)
                        return GameInstallStatus.Configured;
                    else
                        return GameInstallStatus.NotInstalled;
                }
                else
                {
                    return GameInstallStatus.NotInstalled;
                }
            }
            return GameInstallStatus.NotInstalled;
        }
    }
}
