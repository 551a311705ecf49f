/*
 * Describes a run of consecutive matrix positions and expands it into one matrix map per position.
 */
using System.Collections.Generic;

namespace LanleLio.Mapper
{
    public class MatrixRangeMap : RangeMap
    {
        public MatrixRangeMap(int logicalIdx, int ledCount, BrightnessSource brightnessSource) : base(logicalIdx, ledCount, brightnessSource)
        {
        }

        public MatrixRangeMap(int logicalIdx, int ledCount) : base(logicalIdx, ledCount, BrightnessSource.Default)
        {
        }

        public override IEnumerable<IMapPrimitive> Explode()
        {
            for (int i = 0; i < LedCount; i++)
            {
                // Each map gets LogicalIdx plus its offset and the range's brightness source, but
                // no color order or filter, so those keep the single-index constructor's defaults.
                // A count of 0 yields nothing.
                yield return new MatrixMap(LogicalIdx + i)
                {
                    BrightnessSource = this.BrightnessSource
                };
            }
        }
    }
}
