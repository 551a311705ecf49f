using System;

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
    }
}
