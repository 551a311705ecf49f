
/*
 * Settings contract exposing a single read-only geometry item through Geometry.
 */
namespace SimHub.Plugins.Motion.Geometry
{
    public interface IGeometrySettings
    {
        IMotionGeometryItem Geometry { get; }
    }
}
