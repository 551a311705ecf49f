/*
 * Attribute that holds an icon path string for a component class and returns it unchanged.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    internal class DesignerIconAttribute : Attribute
    {
        public string Icon { get; }

        public DesignerIconAttribute(string icon)
        {
            Icon = icon;
        }
    }
}
