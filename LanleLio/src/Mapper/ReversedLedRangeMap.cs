/*
 * Range maps with other layouts. ReversedLedRangeMap counts LED indices downward, ButtonGroupMap
 * points every position at one button, and IgnoreGroupMap fills a stretch of positions with
 * IgnoreMap placeholders.
 */
using System.Collections.Generic;

namespace LanleLio.Mapper
{
    public class ReversedLedRangeMap : RangeMap
    {
        public ReversedLedRangeMap(int startLogicalIdx, int ledCount, BrightnessSource brightnessSource) : base(startLogicalIdx, ledCount, brightnessSource)
        {
        }
        public ReversedLedRangeMap(int startLogicalIdx, int ledCount) : this(startLogicalIdx, ledCount, BrightnessSource.Default)
        {
        }

        public override IEnumerable<IMapPrimitive> Explode()
        {
            for (int i = 0; i < LedCount; i++)
            {
                // Indices fall from LogicalIdx: 9 with LedCount 3 yields LEDs 9, 8 and 7.
                yield return new LedMap(LogicalIdx - i)
                {
                    BrightnessSource = BrightnessSource
                };
            }
        }
    }

   

    public class ButtonGroupMap : RangeMap
    {
        public ButtonGroupMap(int logicalIdx, int ledCount, BrightnessSource brightnessSource) : base(logicalIdx, ledCount, brightnessSource)
        {
        }
        public ButtonGroupMap(int logicalIdx, int ledCount) : base(logicalIdx, ledCount, BrightnessSource.Default)
        {
        }
        /// <summary>
        /// The constructor that takes a filter uses BrightnessSource.Default and passes the filter
        /// to every yielded ButtonMap.
        /// </summary>
        public ButtonGroupMap(int logicalIdx, int ledCount, IColorFilter filter) : base(logicalIdx, ledCount, BrightnessSource.Default)
        {
            ColorFilter = filter;
        }
        public IColorFilter ColorFilter { get; set; }

        public override IEnumerable<IMapPrimitive> Explode()
        {
            for (int i = 0; i < LedCount; i++)
            {
                // LogicalIdx is not offset, so LedCount 4 yields four ButtonMaps for the same
                // button, letting one button colour light several physical LEDs.
                yield return new ButtonMap(LogicalIdx)
                {
                    BrightnessSource = BrightnessSource,
                    ColorFilter = ColorFilter
                };
            }
        }
    }

    public class IgnoreGroupMap : RangeMap
    {
        /// <summary>
        /// Explode never reads the 0 given as LogicalIdx; each yielded IgnoreMap has logical index
        /// -1 and the default brightness source.
        /// </summary>
        public IgnoreGroupMap(int ledCount) : base(0, ledCount, BrightnessSource.Default)
        {
        }
        public override IEnumerable<IMapPrimitive> Explode()
        {
            for (int i = 0; i < LedCount; i++)
            {
                yield return new IgnoreMap()
                {
                    BrightnessSource = BrightnessSource
                };
            }
        }
    }
}
