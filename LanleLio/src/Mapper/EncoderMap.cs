using System.Collections.Generic;
using System.Diagnostics;

namespace LanleLio.Mapper
{
    /// <summary>
    /// One physical LED showing the colour of logical encoder LogicalIdx.
    /// </summary>
    [DebuggerDisplay("Encoder, logical idx : {LogicalIdx}")]
    public class EncoderMap : MapPrimitive
    {
        public EncoderMap(int logicalIdx) : base(logicalIdx)
        {
        }

        public EncoderMap(int logicalIdx, ColorOrder colorOrder) : this(logicalIdx, colorOrder, BrightnessSource.Default)
        {
        }

        public EncoderMap(int logicalIdx, ColorOrder colorOrder, BrightnessSource brightnessSource) : base(logicalIdx, colorOrder, brightnessSource)
        {
        }

        /// <summary>
        /// Yields a copy, so shifting the copy's index leaves this map as it is.
        /// </summary>
        public override IEnumerable<IMapPrimitive> Explode()
        {
            yield return new EncoderMap(LogicalIdx, ColorOrder, BrightnessSource)
            {
                ColorFilter = ColorFilter
            };
        }
    }
}
