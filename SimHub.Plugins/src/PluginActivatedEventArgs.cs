/*
 * Event data naming the activated plugin type and whether activating it requires a reload.
 */
using System;

namespace SimHub.Plugins
{
    public class PluginActivatedEventArgs : EventArgs
    {
        public Type PluginType { get; }

        public bool RequireReload { get; }

        public PluginActivatedEventArgs(Type plugin, bool requireReload)
        {
            PluginType = plugin;
            RequireReload = requireReload;
        }
    }
}
