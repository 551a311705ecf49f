using System.Collections.Generic;

namespace LanleLio.Mapper
{
    /// <summary>
    /// Mapping of the SimHub properties to device primitives
    /// This is the main entry point for mapping a property to the device
    /// </summary>
    public interface IMap
    {
        /// <summary>
        /// Explode the mapping into it's primitive form (aka non-property, device primitives)
        /// </summary>
        /// <returns>Enumeration of IMapPrimitive that refer to the real devices</returns>
        IEnumerable<IMapPrimitive> Explode();
    }
}
