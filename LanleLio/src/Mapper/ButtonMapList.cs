/*
 * Map types that expand into button or encoder primitives when Explode is enumerated.
 * ButtonMapList yields one ButtonMap per listed index, in list order. ButtonRangeMap walks a block
 * of consecutive button indices, and EncoderGroupMap repeats one encoder index. Each Explode is a
 * lazy iterator, so new primitives are built on every enumeration.
 */
using System.Collections.Generic;

namespace LanleLio.Mapper
{
    public class ButtonMapList : IMap
    {
        public ButtonMapList(params int[] indexes)
        {
            Indexes = indexes;
        }
        public int[] Indexes { get; }
        public IEnumerable<IMapPrimitive> Explode()
        {
            foreach (var i in Indexes)
            {
                yield return new ButtonMap(i);
            }
        }
    }



    public class ButtonRangeMap : RangeMap
    {
        public ButtonRangeMap(int logicalIdx, int ledCount, BrightnessSource brightnessSource) : base(logicalIdx, ledCount, brightnessSource)
        {
        }
        public ButtonRangeMap(int logicalIdx, int ledCount) : this(logicalIdx, ledCount, BrightnessSource.Default)
        {
        }

        public override IEnumerable<IMapPrimitive> Explode()
        {
            // Indices run upward from LogicalIdx: LogicalIdx 4 with LedCount 3 yields buttons 4, 5
            // and 6, each with this map's BrightnessSource.
            for (int i = 0; i < LedCount; i++)
            {
                yield return new ButtonMap(LogicalIdx+i)
                {
                    BrightnessSource = BrightnessSource
                };
            }
        }
    }

    public class EncoderGroupMap : RangeMap
    {
        public EncoderGroupMap(int logicalIdx, int ledCount, BrightnessSource brightnessSource) : base(logicalIdx, ledCount, brightnessSource)
        {
        }
        public EncoderGroupMap(int logicalIdx, int ledCount) : this(logicalIdx, ledCount, BrightnessSource.Default)
        {
        }

        public override IEnumerable<IMapPrimitive> Explode()
        {
            // LogicalIdx is not offset here, so LedCount 5 yields five EncoderMaps that all read
            // the same encoder.
            for (int i = 0; i < LedCount; i++)
            {
                yield return new EncoderMap(LogicalIdx)
                {
                    BrightnessSource = BrightnessSource
                };
            }
        }
    }
}
