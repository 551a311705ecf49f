/*
 * Describes a run of consecutive encoder positions and expands it into one encoder map per
 * position, each carrying the range's brightness source.
 */
using System.Collections.Generic;

namespace LanleLio.Mapper
{
    public class EncodersRangeMap : RangeMap
    {
        public EncodersRangeMap(int logicalIdx, int ledCount, BrightnessSource brightnessSource) : base(logicalIdx, ledCount, brightnessSource)
        {
        }

        public EncodersRangeMap(int logicalIdx, int ledCount) : this(logicalIdx, ledCount, BrightnessSource.Default)
        {
        }

        /// <summary>
        /// Indices count up from LogicalIdx: logical index 4 with a count of 3 gives 4, 5 and 6,
        /// and a count of 0 yields nothing.
        /// </summary>
        public override IEnumerable<IMapPrimitive> Explode()
        {
            for (int i = 0; i < LedCount; i++)
            {
                yield return new EncoderMap(LogicalIdx + i)
                {
                    BrightnessSource = this.BrightnessSource
                };
            }
        }
    }
}
