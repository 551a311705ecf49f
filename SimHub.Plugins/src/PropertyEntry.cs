using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// One property of the PluginManager's property tree ("PluginName.PropertyName"): a stored value,
    /// or a delegate that gives the value each time it is read.
    /// </summary>
    public class PropertyEntry
    {
        internal PropertyEntry(string name, Type pluginType, Type valueType)
        {
            Name = name;
            PluginType = pluginType;
            ValueType = valueType;
        }

        public string Name { get; }

        public Type PluginType { get; }

        public Type ValueType { get; internal set; }

        public string Description { get; internal set; }

        public bool Hidden { get; internal set; }

        public SupportStatus SupportStatus { get; internal set; } = SupportStatus.Supported;

        /// <summary>
        /// Set once the property is deleted or detached; holders of the entry look it up again.
        /// </summary>
        public bool IsDeleted { get; internal set; }

        internal object Value;

        internal Func<object> Provider;

        internal AttachedPropertyBase Attached;

        public object Evaluate()
        {
            if (Provider != null)
            {
                return Provider();
            }
            if (Attached != null)
            {
                return Attached.RawValue;
            }
            return Value;
        }
    }
}
