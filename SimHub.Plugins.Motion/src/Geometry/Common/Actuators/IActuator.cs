/*
 * Describes one actuator of a motion geometry: its travel range and unit, crank length, usage,
 * placement and validity, with events for position and rotation changes. CreateView builds its 3D
 * view in a Helix viewport, optionally showing dimensions and hit boxes.
 */
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators
{
    public interface IActuator
    {
        event System.EventHandler MotorPositionChanged;

        event System.EventHandler MotorRotationChanged;

        double GetActuatorRange();

        ActuatorMovementUnit GetActuatorMovementUnit();

        double GetCrankLength();

        double GetUsagePercent();

        IActuatorView CreateView(System.Windows.Media.Media3D.Model3DGroup view, HelixToolkit.Wpf.HelixViewport3D helixViewportMotorView, bool showDimensions, bool showHitBoxes);

        int Index { get; set; }

        System.Windows.Media.Media3D.Point3D MotorPosition { get; set; }

        TopLinkConfig TopLinkConfig { get; }

        bool IsInvalid { get; }

        double ActuatorPositionPercent { get; }

        double InitialSingularityAngle { get; }

        bool IsAutomaticPlacement { get; set; }
    }
}
