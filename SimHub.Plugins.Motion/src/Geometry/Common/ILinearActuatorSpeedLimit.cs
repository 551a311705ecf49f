/*
 * Adds a linear spike filter setting, in millimeters per second, to change-notifying speed-limit
 * settings.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public interface ILinearActuatorSpeedLimit : ISpeedLimitSettings, IGeometrySettings, INotifyPropertyChanged
    {

        double ActuatorsSpikeFilterMmPerSecond { get; set; }
    }
}
