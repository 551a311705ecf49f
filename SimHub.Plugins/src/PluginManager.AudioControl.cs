// Written for the AudioControl part: the typed form of AttachProperty that AudioControlPlugin calls.
using System;

namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        public void AttachProperty<T>(string name, Type pluginType, AttachedProperty<T> property, string description = null, bool hidden = false)
        {
            AttachProperty(name, pluginType, (AttachedPropertyBase)property, description, hidden);
        }
    }
}
