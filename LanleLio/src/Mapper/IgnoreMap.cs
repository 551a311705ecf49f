/*
 * A placeholder primitive fixed at logical index -1; Explode yields one fresh IgnoreMap that
 * carries only this instance's ColorFilter.
 */
using System.Collections.Generic;

namespace LanleLio.Mapper
{
    public class IgnoreMap : MapPrimitive
    {
        public IgnoreMap() : base(-1)
        {
        }

        public override IEnumerable<IMapPrimitive> Explode()
        {
            yield return new IgnoreMap()
            {
                ColorFilter = ColorFilter
            };
        }
    }
}
