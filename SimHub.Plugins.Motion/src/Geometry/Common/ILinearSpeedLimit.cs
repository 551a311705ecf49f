/*
 * Adds a linear actuator speed limit, in millimeters per second, to change-notifying speed-limit
 * settings.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public interface ILinearSpeedLimit : ISpeedLimitSettings, IGeometrySettings, INotifyPropertyChanged
    {
        double ActuatorsLinearSpeedLimitMmPerSecond { get; set; }
    }
}
