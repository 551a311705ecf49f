using System.IO;
using TaltaZa;

namespace SimHubWPF.Properties
{
    /// <summary>
    /// The program-wide settings files, in the common storage folder of the plugins' data.
    /// </summary>
    public static class SettingsEx
    {
        private static GlobalSettings globalSettings;

        /// <summary>The plugins' data folder; the start sets it with the PluginManager's.</summary>
        public static string Root { get; set; } = "PluginsData";

        private static string GlobalSettingsPath => Path.Combine(Root, "Common", "GlobalSettings.json");

        public static GlobalSettings GlobalSettings => globalSettings ?? (globalSettings = GlobalSettingsPath.FromJsonFileOrDefault<GlobalSettings>() ?? new GlobalSettings());

        public static void SaveGlobalSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalSettingsPath));
            GlobalSettings.ToJsonFile(GlobalSettingsPath);
        }
    }

    public class GlobalSettings
    {
        /// <summary>Verbose logging, such as the browser engine's.</summary>
        public bool AdvancedLogging { get; set; }
    }
}
