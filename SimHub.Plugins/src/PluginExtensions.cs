using System;
using TaltaZa;

namespace SimHub.Plugins
{
    /// <summary>
    /// Shortcuts for a plugin to register its own actions and properties under its type.
    /// </summary>
    public static class PluginExtensions
    {
        public static void AddAction<TPlugin>(this IPlugin plugin, string name, Action<PluginManager, string> action)
        {
            plugin.PluginManager.AddAction<TPlugin>(name, action);
        }

        public static void AttachDelegate<T>(this IPlugin plugin, string name, Func<T> valueProvider)
        {
            plugin.PluginManager.AttachDelegate(name, plugin.GetType(), valueProvider);
        }

        /// <summary>
        /// The plugin's settings saved under the name in the common storage (PluginTypeName.name.json); the default
        /// factory's value when there is no such file or it can't be read.
        /// </summary>
        public static T ReadCommonSettings<T>(this IPlugin plugin, string settingsName, Func<T> defaultValue)
        {
            var file = plugin.PluginManager.GetCommonStoragePath(plugin.GetType().Name + "." + settingsName + ".json");
            return file.FromJsonFileWithVersionning<T>() ?? defaultValue();
        }
    }
}
