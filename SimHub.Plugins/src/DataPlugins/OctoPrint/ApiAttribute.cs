/*
 * An attribute that holds one path string, given when the attribute is applied.
 */
using System;

namespace SimHub.Plugins.DataPlugins.OctoPrint
{
    public class ApiAttribute : Attribute
    {
        /// <summary>
        /// Read-only outside the class; only the constructor sets it.
        /// </summary>
        public string Path { get; private set; }

        public ApiAttribute(string path)
        {
            Path = path;
        }
    }
}
