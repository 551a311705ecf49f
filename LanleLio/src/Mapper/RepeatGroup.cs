using System.Collections.Generic;
using System.Linq;

namespace LanleLio.Mapper
{
    public class RepeatGroup : IMap
    {
        public RepeatGroup(IMap map, int repetitions)
        {
            Map = map;
            Repetitions = repetitions;
        }

        public IMap Map { get; }
        public int Repetitions { get; }

        public IEnumerable<IMapPrimitive> Explode()
        {
            //assumes there is no gaps in indexes (if not simply change the reset so it equals the last index +1)
            for (int i = 0; i < Repetitions; i++)
            {
                // Explode runs afresh on every pass, so each repetition shifts its own new
                // primitives.
                var ex = Map.Explode();
                // Logical span of one repetition: indices 0..3 give 4, so the second pass shifts
                // them to 4..7. Gaps in the indices would still be counted within the span.
                var maprange = ex.Max(j => j.LogicalIdx) - ex.Min(j => j.LogicalIdx) + 1;
                foreach (var map in ex)
                {
                    map.LogicalIdx += i * maprange;
                    yield return map;
                }
            }
        }
    }
}
