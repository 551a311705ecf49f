/*
 * Result of a capsule-to-box query: the signed gap and the closest point on each shape.
 */
namespace SimHub.Plugins.Motion.Geometry.Common.HitBoxes
{
    using Core.Maths;

    public class CylinderToOBBResult
    {
        public double SignedDistance { get; set; }
        public DVector3 WorldPointOnSegment { get; set; }
        public DVector3 WorldPointOnOBB { get; set; }
    }
}
