using System.Collections.Generic;
using System.Diagnostics;

namespace LanleLio.Mapper
{
    /// <summary>
    /// One physical LED showing the colour of logical telemetry (RPM) LED LogicalIdx.
    /// </summary>
    [DebuggerDisplay("Led, logical idx : {LogicalIdx}")]
    public class LedMap : MapPrimitive
    {
        public LedMap(int logicalIdx) : base(logicalIdx)
        {
        }

        public LedMap(int logicalIdx, ColorOrder colorOrder) : this(logicalIdx, colorOrder, BrightnessSource.Default)
        {
        }

        public LedMap(int logicalIdx, ColorOrder colorOrder, BrightnessSource brightnessSource) : base(logicalIdx, colorOrder, brightnessSource)
        {
        }

        /// <summary>
        /// Yields a copy, so shifting the copy's index leaves this map as it is.
        /// </summary>
        public override IEnumerable<IMapPrimitive> Explode()
        {
            yield return new LedMap(LogicalIdx, ColorOrder, BrightnessSource)
            {
                ColorFilter = ColorFilter
            };
        }
    }
}
