using System;

namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        /// <summary>
        /// The start/end/press-fallback action of AddAction(name, type, isInput, ...), named after
        /// the plugin type TPlugin.
        /// </summary>
        public void AddAction<TPlugin>(string name, bool isInput, Action<PluginManager, string> actionStart, Action<PluginManager, string> actionEnd, Action<PluginManager, string> pressFallback = null)
        {
            AddAction(name, typeof(TPlugin), isInput, actionStart, actionEnd, pressFallback);
        }

        /// <summary>
        /// An action (not an input) with a start and an end.
        /// </summary>
        public void AddAction(string name, Type pluginType, Action<PluginManager, string> actionStart, Action<PluginManager, string> actionEnd)
        {
            AddAction(name, pluginType, false, actionStart, actionEnd);
        }
    }
}
