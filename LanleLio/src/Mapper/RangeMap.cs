/*
 * Base for maps covering LedCount positions from LogicalIdx with one BrightnessSource, all fixed
 * at construction; each subclass's Explode decides how those positions become primitives.
 */
using System.Collections.Generic;

namespace LanleLio.Mapper
{
    public abstract class RangeMap : IMap
    {
        public abstract IEnumerable<IMapPrimitive> Explode();
        public RangeMap(int logicalIdx, int ledCount, BrightnessSource brightnessSource)
        {
            LogicalIdx = logicalIdx;
            LedCount = ledCount;
            BrightnessSource = brightnessSource;
        }
        public int LogicalIdx { get; }
        public int LedCount { get; }
        public BrightnessSource BrightnessSource { get; }
    }
}
