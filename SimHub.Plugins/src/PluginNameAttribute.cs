/*
 * Class-level attribute that attaches a name string, kept in a public field.
 */
using System;

namespace SimHub.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginNameAttribute : Attribute
    {
        public string name;

        public PluginNameAttribute(string name)
        {
            this.name = name;
        }
    }
}
