/*
 * Switches on a shared-memory plugin entry in the game's CustomPluginVariables JSON files and
 * reports whether that entry is enabled. ConfigureGame first runs the base pak install, then edits
 * the player file and, only when ConfigureGlobal is true, the global plugins file; both paths sit
 * under SteamInstallPath. GetInstallStatus follows the same order: base status first, then the
 * player file, then the global file when ConfigureGlobal applies. When checking, a file that is
 * missing, blank or the literal null counts as not installed, while configuring replaces such a
 * file with an empty object.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RfactorReader
{
    public class RF2InstallManager : GamePakInstallManager
    {
        /// <summary>
        /// The default false limits both configuring and status checks to the player file; derived
        /// classes can override it to include the global file.
        /// </summary>
        protected virtual bool ConfigureGlobal => false;


        public RF2InstallManager(string pakPath) : base(pakPath)
        {

        }

        public override async Task<bool> ConfigureGame()
        {
            // Plugin files are edited only after the base install succeeds; a false result skips
            // every JSON write.
            if(await base.ConfigureGame())
            {
                Configure(getPLayerJsonPath());
                if (ConfigureGlobal)
                {
                    Configure(getGlobalJsonPath());
                }
                return true;
            }
            return false;
        }

        private static void Configure(string path)
        {
            // A missing file, and its folder, are created holding an empty JSON object so the read
            // below always has something to parse.
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "{}");
            }

            if (File.Exists(path))
            {
                var data = ReadConfiguration(path);

                // An absent or non-object entry is replaced by a fresh one with default settings;
                // an existing entry keeps its other settings and is only switched on. The enabled
                // key name, leading space included, must match the one ChckPath reads.
                if (!(data["rFactor2SharedMemoryMapPlugin64.dll"] is JObject rfObj))
                {
                    rfObj = new JObject();
                    data["rFactor2SharedMemoryMapPlugin64.dll"] = rfObj;
                    rfObj[" Enabled"] = 1;
                    rfObj["DebugISIInternals"] = 0;
                    rfObj["DebugOutputLevel"] = 0;
                    rfObj["EnableStockCarRulesPlugin"] = 0;
                }
                else
                {
                    rfObj[" Enabled"] = 1;
                }

                // The whole document is rewritten indented, so entries for other plugins survive
                // but the file's original formatting does not.
                File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
            }

        }

        private static JObject ReadConfiguration(string path)
        {
            var content = File.ReadAllText(path);
            // Blank content or a bare null is reset on disk to an empty object; anything else goes
            // to JObject.Parse, which throws on invalid JSON.
            if (IsEmptyConfiguration(content))
            {
                File.WriteAllText(path, "{}");
                return new JObject();
            }

            return JObject.Parse(content);
        }

        private static bool IsEmptyConfiguration(string content)
        {
            // For example, " NULL " trims to NULL and matches ignoring case, while "{}" does not.
            return string.IsNullOrWhiteSpace(content) || string.Equals(content.Trim(), "null", StringComparison.OrdinalIgnoreCase);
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
            // Any base status other than Installed is returned unchanged, so plugin files are
            // checked only for an installed pak.
            var stat = base.GetInstallStatus();
            if (stat == GameInstallStatus.Installed)
            {
                var playerPath = getPLayerJsonPath();
                stat = ChckPath(playerPath);
                if (stat != GameInstallStatus.Installed)
                {
                    return stat;
                }
                else
                {
                    var globalPath = getGlobalJsonPath();
                    if (ConfigureGlobal)
                    {
                        stat = ChckPath(globalPath);
                        return stat;
                    }
                    else
                    {
                        return stat;
                    }
                }
            }
            else
            {
                return stat;
            }
        }

        private static GameInstallStatus ChckPath(string path)
        {
            if (File.Exists(path))
            {
                var content = File.ReadAllText(path);
                if (IsEmptyConfiguration(content))
                {
                    return GameInstallStatus.NotInstalled;
                }

                // Unlike ReadConfiguration, an empty file is not rewritten here; invalid JSON
                // still throws from Parse.
                var data = JObject.Parse(content);
                if (data["rFactor2SharedMemoryMapPlugin64.dll"] is JObject rfObj)
                {
                    // Only an enabled value reading as integer 1 counts; a missing key yields null
                    // and fails, as does 0.
                    if (rfObj[" Enabled"]?.Value<int?>() == 1)
                    {
                        return GameInstallStatus.Installed;
                    }
                    else
                    {
                        return GameInstallStatus.NotInstalled;
                    }
                }
                else
                {
                    return GameInstallStatus.NotInstalled;
                }

            }
            else
            {
                return GameInstallStatus.NotInstalled;
            }
        }
    }
}
