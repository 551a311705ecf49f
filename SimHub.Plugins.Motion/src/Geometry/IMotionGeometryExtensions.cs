using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Geometry
{
    public static class IMotionGeometryExtensions
    {
        /// <summary>
        /// Flattens a geometry (which could be composite) to individual subgeometries
        /// </summary>
        public static IEnumerable<IMotionGeometryItem> GetAllSubGeometries(this IMotionGeometry geometry)
        {
            // No composite? Return simple geometry
            if (!(geometry is ICompositeGeometry composite))
            {
                yield return geometry;
                yield break;
            }

            // Composite found? Return flattened components
            yield return composite.BaseGeometry;
            // The base geometry comes first, then extra axes in order; nested composites are not
            // flattened further.
            foreach (var item in composite.ExtraAxis)
            {
                yield return item;
            }
        }
    }
}
