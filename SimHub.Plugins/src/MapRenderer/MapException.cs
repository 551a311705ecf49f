/*
 * Exception the map renderers throw in place of underlying errors.
 */
using System;

namespace SimHub.Plugins.MapRenderer
{
    public class MapException : Exception
    {
        public MapException(string message) : base(message)
        { }
    }
}
