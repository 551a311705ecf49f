/*
 * Adds an angular spike filter setting, in degrees per second, to change-notifying speed-limit
 * settings.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    public interface IAngularSpeedLimit : ISpeedLimitSettings, IGeometrySettings, INotifyPropertyChanged
    {
        double ActuatorsSpikeFilterDegreesPerSecond { get; set; }
    }
}
