/*
 * Base for single-position map entries: it is both a map and the primitive its Explode produces,
 * and it holds a mutable logical index, colour filter, colour order and brightness source.
 */
using System.Collections.Generic;

namespace LanleLio.Mapper
{
    public abstract class MapPrimitive : IMap, IMapPrimitive
    {
        public abstract IEnumerable<IMapPrimitive> Explode();
        public MapPrimitive(int logicalIdx)
        {
            LogicalIdx = logicalIdx;
        }
        public MapPrimitive(int logicalIdx, ColorOrder colorOrder, BrightnessSource brightnessSource) : this(logicalIdx)
        {
            ColorOrder = colorOrder;
            BrightnessSource = brightnessSource;
        }

        

        public IColorFilter ColorFilter { get; set; }
        public int LogicalIdx { get; set; }
        public ColorOrder ColorOrder { get; set; }

        public BrightnessSource BrightnessSource { get; set; }
    }

}
