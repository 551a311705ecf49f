using GameReaderCommon;

using Microsoft.Win32;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using TaltaZa.Shell;

namespace LFSReader
{
    /// <summary>
    /// Installer for BeamNG.drive. It locates settings.json, turns on the OutGauge and motionSim
    /// outputs on UDPPort, and reports whether they are configured.
    /// </summary>
    public class BeamNgManagerInstaller : GameInstallManagerBase, IGameInstallManager
    {
        public string GetPath()
        {
            // Default user folder under LocalApplicationData. The registry override below replaces
            // only this base, not the documents fallback.
            string appdata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeamNG.drive");
            string documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeamNG", "BeamNG.drive");

            var key = Registry.CurrentUser.OpenSubKey(@"Software\BeamNG\BeamNG.drive");
            if (key != null)
            {
                // A userpath_override value in the registry takes priority over the default user
                // folder.
                if (key.GetValue("userpath_override") != null)
                    appdata = key.GetValue("userpath_override") as string;
            }

            // First choice: the latest.lnk shortcut in the user folder, which resolves to the
            // active version folder.
            string latest_lnk_path = Path.Combine(appdata, "latest.lnk");
            if (File.Exists(latest_lnk_path))
            {
                var latest = ShellLinkHelper.ResolveShortcut(latest_lnk_path);
                return Path.Combine(latest, "settings\\settings.json");
            }

            string version_file_path = Path.Combine(appdata, "version.txt");
            if (File.Exists(version_file_path))
            {
                // Any failure reading or parsing version.txt falls through to the next candidate
                // path.
                try
                {
                    string full_version = File.ReadAllText(version_file_path);
                    string version = string.Join(".", full_version.Split('.').Take(2));

                    if (Directory.Exists(Path.Combine(appdata, version))
                        && Directory.Exists(Path.Combine(appdata, version, "settings")))
                    {
                        return Path.Combine(appdata, version, "settings\\settings.json");
                    }
                }
                catch { }
            }

            try
            {
                if (Directory.Exists(Path.Combine(documents, "current"))
                && Directory.Exists(Path.Combine(documents, "current", "settings")))
                {
                    return Path.Combine(documents, "current", "settings\\settings.json");
                }
            }
            catch { }

            // Last resort. This path is returned even if it does not exist, so callers must check
            // File.Exists.
            string mydocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(mydocs, "BeamNG.drive\\settings\\settings.json");
        }
        /// <summary>
        /// Points both protocols at the same UDPPort. Ports are written as JSON strings, because
        /// GetInstallStatus compares them as strings.
        /// </summary>
        public async Task<bool> ConfigureGame()
        {
            var Path = GetPath();

            JToken jsonObj = null;
            if (File.Exists(Path))
            {
                // Other keys are kept, but the whole file is rewritten with indented formatting.
                jsonObj = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(Path));

                jsonObj["protocols_outgauge_enabled"] = true;
                jsonObj["protocols_outgauge_port"] = UDPPort.ToString();

                jsonObj["protocols_motionSim_enabled"] = true;
                jsonObj["protocols_motionSim_port"] = UDPPort.ToString();

                File.WriteAllText(Path, JsonConvert.SerializeObject(jsonObj, Formatting.Indented));

                await Task.Delay(800);
                return true;
            }

            // When no settings file is found, nothing is created and false is returned.
            return false;
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                string Path = GetPath();
                // The cloud copy's path is built by text replacement, so it only works while
                // GetPath ends with "settings\\settings.json".
                string OverridePath = GetPath().Replace("settings\\settings.json", "settings\\cloud\\settings.json");

                if (File.Exists(Path))
                {
                    var jsonObj = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(Path));

                    if (File.Exists(OverridePath))
                    {
                        var jsonObjOverride = JsonConvert.DeserializeObject<JToken>(File.ReadAllText(OverridePath));
                        // Values in the main file win. The cloud file only supplies keys the main
                        // file lacks.
                        MergeJson(jsonObj, jsonObjOverride);
                    }

                    var protocols_outgauge_enabled = (jsonObj["protocols_motionSim_enabled"] as JValue)?.Value is bool v0 && v0;
                    // A port stored as a JSON number is not a string, so it reads as null and the
                    // status becomes Incomplete.
                    var protocols_outgauge_port = (jsonObj["protocols_outgauge_port"] as JValue)?.Value as string == UDPPort.ToString();

                    var protocols_motionSim_enabled = (jsonObj["protocols_outgauge_enabled"] as JValue)?.Value is bool v1 && v1;
                    var protocols_motionSim_port = (jsonObj["protocols_motionSim_port"] as JValue)?.Value as string == UDPPort.ToString();

                    if (protocols_outgauge_enabled && protocols_outgauge_port && protocols_motionSim_enabled && protocols_motionSim_port)
                        return GameInstallStatus.Installed;
                    return GameInstallStatus.WrongConfiguration;
                }
                // NotFound means the settings file is missing. Any exception is logged and
                // reported as Error instead.
                return GameInstallStatus.GameNotDetected;
            }
            catch (Exception ex)
            {
                SimHub.Logging.Current.Error(ex.ToString());
                return GameInstallStatus.GameDetectionError;
            }
        }

        /// <summary>
        /// Adds properties from source that target lacks, recursing where both sides hold objects.
        /// Existing non-object values and arrays in target are never overwritten.
        /// </summary>
        private void MergeJson(JToken target, JToken source)
        {
            foreach (var item in source)
            {
                if (item is JProperty prop)
                {
                    var targetProp = target[prop.Name];

                    if (targetProp != null && targetProp.Type == JTokenType.Object && prop.Value.Type == JTokenType.Object)
                        MergeJson(targetProp, prop.Value);
                    else if (targetProp == null)
                        target[prop.Name] = prop.Value;
                }
            }
        }

    }
}
