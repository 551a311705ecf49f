using SimHub.Plugins.Motion.Controllers;

namespace SimHub.Plugins.Motion.Geometry
{
    public interface IGeometrySettings
    {
        IMotionGeometryItem Geometry { get; }
    }
}
