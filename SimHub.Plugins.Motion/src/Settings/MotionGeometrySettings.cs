/*
 * Holds two composite geometries, a primary Geometry and a SecondaryGeometry.
 */
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Geometry;

namespace Simhub.Plugins.Motion.Settings
{
    public class MotionGeometrySettings
    {
        public ICompositeGeometry Geometry { get; set; }
        public ICompositeGeometry SecondaryGeometry { get; set; }
    }
}
