using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// The property is not sent to the web dashboards (the web plugin's property watcher skips it).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class WebIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// The property is sent to the web dashboards under another name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class WebUpdateNameAttribute : Attribute
    {
        public WebUpdateNameAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>
    /// The property can't be bound to a formula: it is left out of the item's BindableProperties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class NoBindingAttribute : Attribute
    {
    }
}
