/*
 * Extension methods that answer capability questions for a geometry. Corner haptics depend only on
 * the geometry not being GenericGeometryNull, and the axis checks search the axes returned by
 * GetInputMotionAxis.
 */
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using System.Linq;

namespace SimHub.Plugins.Motion.Geometry
{
    public static class GeometryCapabilityExtensions
    {
        /// <summary>
        /// Indicates whether a geometry has capability for haptic pattern.
        /// </summary>
        public static bool GetCapabilityCornerHaptic(this IMotionGeometry geometry)
        {
            return !(geometry is GenericGeometryNull);
        }

        public static bool GetCapabilityNoConversionsAxis(this IMotionGeometry geometry, MotionAxis axis)
        {
            // A null geometry or a null axis list gives false through the null-conditional calls
            // and ??.
            return geometry?.GetInputMotionAxis(false, false)?.Any(i => i == axis) ?? false;
        }

        public static bool GetCapabilityBeltSingleOrDual(this IMotionGeometry geometry)
        {
            // Passes true for both flags, unlike the check above; either the center or the left
            // tensioner axis counts.
            return geometry?.GetInputMotionAxis(true, true)?
                .Any(i =>
                    i == MotionAxis.ExtraBeltTensionerCenterPercent ||
                    i == MotionAxis.ExtraBeltTensionerLeftPercent) ?? false;
        }
    }
}
