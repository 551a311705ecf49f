/*
 * Locates the game's settings.json, patches it and the mods database so the game sends telemetry
 * on UDPPort, installs an add-on package into the mods folder, and reports whether all of that is
 * in place. GetPath picks the settings file, and GetModsPath, GetDBPath and GetInstaller all
 * derive from it, so every method follows whatever GetPath resolves at the time of the call.
 * ConfigureGame writes exactly the values that GetInstallStatus later checks, so the two must be
 * changed together.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RBR.LSP;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TaltaZa.Shell;

namespace LFSReader
{
    public class BeamNgExtraManagerInstaller : GameInstallManagerBase, IGameInstallManager
    {
        public string GetPath()
        {
            // Default user folder under local application data; the registry override below can
            // replace it, while regUserPath is never overridden and is only used by the 'current'
            // fallback.
            string userPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeamNG.drive");
            string regUserPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeamNG", "BeamNG.drive");

            var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\BeamNG\BeamNG.drive");
            // The override replaces only userPath, so the latest.lnk and version.txt lookups below
            // then run inside the overridden folder.
            if (key != null && key.GetValue("userpath_override") != null)
            {
                userPath = key.GetValue("userpath_override") as string;
            }

            var latestShortcut = Path.Combine(userPath, "latest.lnk");

            // First choice is a latest.lnk shortcut whose resolved target is taken as the folder
            // holding settings; whether settings.json exists there is not checked here.
            if (File.Exists(latestShortcut))
            {
                var latestTarget = ShellLinkHelper.ResolveShortcut(latestShortcut);
                return Path.Combine(latestTarget, @"settings\settings.json");
            }

            var latestTxt = Path.Combine(userPath, "version.txt");
            if (File.Exists(latestTxt))
            {
                // Read or path errors fall silently through to the next fallback.
                try
                {
                    var ver = File.ReadAllText(latestTxt);
                    // Keeps only the first two dot-separated parts, so text x.y.z selects folder
                    // x.y; both that folder and its settings subfolder must exist.
                    var firstTwoParts = string.Join(".", ver.Split('.').Take(2));

                    if (Directory.Exists(Path.Combine(userPath, firstTwoParts)) && Directory.Exists(Path.Combine(userPath, firstTwoParts, "settings")))
                    {
                        return Path.Combine(userPath, firstTwoParts, @"settings\settings.json");
                    }
                }
                catch
                {

                }
            }

            try
            {
                // Third choice is a 'current' folder under the fixed local-data path, again
                // requiring its settings subfolder.
                if (Directory.Exists(Path.Combine(regUserPath, "current")) && Directory.Exists(Path.Combine(regUserPath, "current", "settings")))
                {
                    return Path.Combine(regUserPath, "current", @"settings\settings.json");
                }
            }
            catch
            {

            }

            // Last resort under the Documents folder, returned without any existence check;
            // callers test File.Exists themselves.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"BeamNG.drive\settings\settings.json");
        }

        /// <summary>
        /// The mods folder is a sibling of the settings folder: X\settings\settings.json gives
        /// X\mods, with FullName resolving the "..".
        /// </summary>
        public string GetModsPath() => new FileInfo(Path.Combine(Path.GetDirectoryName(GetPath()), "..", "mods")).FullName;

        public Task<bool> ConfigureGame()
        {
            string path = GetPath();

            // A missing settings file returns false without touching the database, the package or
            // the install folder.
            if (File.Exists(path))
            {
                var json = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(path));
                // The port is stored as text, which is the form GetInstallStatus compares against.
                json["protocols_simhubextras_port"] = UDPPort.ToString();
                // Keys are changed only when present with the unwanted value; a missing key stays
                // absent.
                if (json["protocols_others_enabled"]?.Value<bool>() == false)
                {
                    json["protocols_others_enabled"] = true;
                }

                if (json["disableModsAfterUpdate"]?.Value<bool>() == true)
                {
                    json["disableModsAfterUpdate"] = false;
                }

                File.WriteAllText(path, JsonConvert.SerializeObject(json, Formatting.Indented));


                // The mod entry is set active and db.json rewritten only when the entry exists and
                // is explicitly false; a missing entry or missing db.json is left alone.
                if (File.Exists(GetDBPath()))
                {
                    var db = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(GetDBPath()));

                    if (db["mods"]?["simhubextras"]?["active"]?.Value<bool>() == false)
                    {
                        db["mods"]["simhubextras"]["active"] = true;

                        File.WriteAllText(GetDBPath(), JsonConvert.SerializeObject(db, Formatting.Indented));
                    }
                }

                // The package goes in after the JSON edits, then the lua file in the install
                // folder is removed, because GetInstallStatus treats that file's presence as not
                // configured.
                GetInstaller().Install();

                if (File.Exists(Path.Combine(SteamInstallPath, "lua", "vehicle", "extensions", "auto", "simhubextras.lua")))
                {
                    File.Delete(Path.Combine(SteamInstallPath, "lua", "vehicle", "extensions", "auto", "simhubextras.lua"));
                }

                return Task.FromResult(true);
            }


            return Task.FromResult(false);
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                string path = GetPath();

                if (File.Exists(path))
                {
                    var json = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(path));
                    bool valid = true;

                    // A port stored as a number rather than text fails this match, because the
                    // value is then not a string.
                    valid = ((json["protocols_simhubextras_port"] as JValue)?.Value as string) == UDPPort.ToString();

                    if (json["protocols_others_enabled"]?.Value<bool>() == false)
                    {
                        valid = false;
                    }

                    if (json["disableModsAfterUpdate"]?.Value<bool>() == true)
                    {
                        valid = false;
                    }


                    // IsValid is evaluated before the && and so runs even when an earlier check
                    // already failed.
                    valid = GetInstaller().IsValid() && valid;

                    if (File.Exists(Path.Combine(SteamInstallPath, "lua", "vehicle", "extensions", "auto", "simhubextras.lua")))
                    {
                        valid = false;
                    }

                    if (File.Exists(GetDBPath()))
                    {
                        var db = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(GetDBPath()));

                        if (db["mods"]?["simhubextras"]?["active"]?.Value<bool>() == false)
                        {
                            valid = false;
                        }
                    }

                    return valid ? GameInstallStatus.Installed : GameInstallStatus.GameNotConfigured;
                }

                // No settings file means the game is not detected, which is distinct from a game
                // that was found but is not configured.
                return GameInstallStatus.GameNotDetected;
            }
            catch (Exception ex)
            {
                // Any exception, such as unreadable or malformed JSON, is logged and reported as
                // NotInstalled instead of being thrown.
                SimHub.Logging.Current.Error(ex.ToString());
                return GameInstallStatus.NotInstalled;
            }
        }

        private string GetDBPath()
        {
            return Path.Combine(GetModsPath(), "db.json");
        }

        private GameReaderCommon.PakInstaller GetInstaller()
        {
            // A new installer is built per call, targeting the mods folder resolved at that
            // moment.
            return new GameReaderCommon.PakInstaller(@"_Addons\GamePlugins\BeamNgExtra\install.pak", GetModsPath());
        }
    }
}
