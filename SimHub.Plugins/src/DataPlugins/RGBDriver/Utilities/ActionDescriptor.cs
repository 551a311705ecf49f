using System;

namespace SimHub.Plugins.DataPlugins.RGBDriver.Utilities
{
    /// <summary>
    /// A type that a JSON converter creates from its TypeName (as RGBMatrixDriver's own ActionDescriptor).
    /// </summary>
    public class ActionDescriptor
    {
        public string Name { get; set; }
        public Type ActionType { get; set; }
    }
}
