/*
 * Defines an attribute that attaches an icon resource path string to a class.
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
