using TaltaZa;

namespace SimHub.Plugins
{
    /// <summary>
    /// The writing side of PluginExtensions.ReadCommonSettings (written for 028's MotionPlugin).
    /// </summary>
    public static class PluginCommonSettingsExtensions
    {
        /// <summary>
        /// Saves the settings under the name in the common storage (PluginTypeName.name.json), keeping the previous copies.
        /// </summary>
        public static void SaveCommonSettings<T>(this IPlugin plugin, string settingsName, T settings)
        {
            var file = plugin.PluginManager.GetCommonStoragePath(plugin.GetType().Name + "." + settingsName + ".json");
            settings.ToJsonFileWithVersionning(file);
        }
    }
}
