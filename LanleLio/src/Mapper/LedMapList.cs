/*
 * LedMapList yields one LedMap per listed index, in list order, each given the list's ColorFilter.
 * LedRangeMap yields LED primitives for consecutive logical indices, each with the range's
 * BrightnessSource.
 */
using System.Collections.Generic;

namespace LanleLio.Mapper
{
    public class LedMapList : IMap
    {
        public IColorFilter ColorFilter { get; set; }
        public LedMapList(params int[] indexes)
        {
            Indexes = indexes;
        }
        public int[] Indexes { get; }
        public IEnumerable<IMapPrimitive> Explode()
        {
            foreach (var i in Indexes)
            {
                yield return new LedMap(i)
                {
                    ColorFilter = ColorFilter
                };
            }
        }


    }

    public class LedRangeMap : RangeMap
    {
        public LedRangeMap(int startLogicalIdx, int ledCount, BrightnessSource brightnessSource) : base(startLogicalIdx, ledCount, brightnessSource)
        {
        }
        public LedRangeMap(int startLogicalIdx, int ledCount) : this(startLogicalIdx, ledCount, BrightnessSource.Default)
        {
        }

        public override IEnumerable<IMapPrimitive> Explode()
        {
            // Start 10 with LedCount 3 yields LEDs 10, 11 and 12, and a LedCount of zero or less
            // yields nothing.
            for (int i = 0; i < LedCount; i++)
            {
                yield return new LedMap(LogicalIdx+i)
                {
                    BrightnessSource = BrightnessSource
                };
            }
        }
    }
}
