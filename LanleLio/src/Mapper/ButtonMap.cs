using System.Collections.Generic;
using System.Diagnostics;

namespace LanleLio.Mapper
{
    /// <summary>
    /// One physical LED showing the colour of logical button LogicalIdx.
    /// </summary>
    [DebuggerDisplay("Button, logical idx : {LogicalIdx}")]
    public class ButtonMap : MapPrimitive
    {
        public ButtonMap(int logicalIdx) : base(logicalIdx)
        {
        }

        public ButtonMap(int logicalIdx, ColorOrder colorOrder) : this(logicalIdx, colorOrder, BrightnessSource.Default)
        {
        }

        public ButtonMap(int logicalIdx, ColorOrder colorOrder, BrightnessSource brightnessSource) : base(logicalIdx, colorOrder, brightnessSource)
        {
        }

        /// <summary>
        /// Yields a copy, so shifting the copy's index leaves this map as it is.
        /// </summary>
        public override IEnumerable<IMapPrimitive> Explode()
        {
            yield return new ButtonMap(LogicalIdx, ColorOrder, BrightnessSource)
            {
                ColorFilter = ColorFilter
            };
        }
    }
}
