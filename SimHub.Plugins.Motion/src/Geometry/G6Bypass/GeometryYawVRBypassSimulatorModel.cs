/*
 * Holds the seat and yaw transforms that GeometryYawVRBypass.UpdateUIData replaces. The
 * PropertyChanged attribute adds change notification, so bindings see each new transform.
 */
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;
using PropertyChanged;

namespace SimHub.Plugins.Motion.Geometry.G6Bypass;

[AddINotifyPropertyChangedInterface]

public class GeometryYawVRBypassSimulatorModel
{
    public Transform3D TransformSeat { get; internal set; } = new MatrixTransform3D();
    public Transform3D TransformYaw { get; internal set; } = new MatrixTransform3D();
}
