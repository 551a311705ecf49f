/*
 * Maps one matrix position to its logical index, together with a color order, a color filter and a
 * brightness source.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace LanleLio.Mapper
{
    [DebuggerDisplay("Matrix, logical idx : {LogicalIdx}")]
    public class MatrixMap : MapPrimitive
    {
        public MatrixMap(int LogicalIdx) : base(LogicalIdx)
        {
        }
        public MatrixMap(int logicalIdx, ColorOrder colorOrder) : this(logicalIdx, colorOrder, BrightnessSource.Default)
        {
        }
        public MatrixMap(int logicalIdx, ColorOrder colorOrder, BrightnessSource brightnessSource) : base(logicalIdx, colorOrder, brightnessSource)
        {
        }

        /// <summary>
        /// A single map explodes into one copy of itself with the same index, color order, filter
        /// and brightness source.
        /// </summary>
        public override IEnumerable<IMapPrimitive> Explode()
        {
            yield return new MatrixMap(LogicalIdx, this.ColorOrder)
            {
                ColorFilter = ColorFilter,
                BrightnessSource = this.BrightnessSource
            };
        }
    }
}
