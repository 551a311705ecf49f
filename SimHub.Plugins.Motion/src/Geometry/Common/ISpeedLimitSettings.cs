using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.Common
{
    /// <summary>
    /// Settings of a geometry that carry actuator speed limits; the linear and angular limits
    /// extend it.
    /// </summary>
    public interface ISpeedLimitSettings : IGeometrySettings, INotifyPropertyChanged
    {
    }
}
