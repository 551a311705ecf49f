/*
 * Exposes an actuator's 3D view: label and hitbox visibility, the actuator it shows, and its
 * points in absolute coordinates.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators
{
    public interface IActuatorView
    {
        bool LabelVisibility { get; set; }
        bool HitboxVisibility { get; set; }

        IActuator GetMotor();
        Point3D GetAbsolutePosition(Point3D motorRelativePosition = default);
        Point3D GetSizeStart();
        IEnumerable<Point3D> GetFloorPoints();
    }
}
