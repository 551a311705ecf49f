/*
 * Geometry settings that cap actuator speed in mm/s or degrees/s and expose typical travel-time
 * strings.
 */
namespace SimHub.Plugins.Motion.Geometry.Common
{
    public interface IActuatorSpeedLimit : IGeometrySettings
    {
        double ActuatorsSpikeFilterMmPerSecond { get; set; }
        string TypicalTimeUpToDown { get; }
        string TypicalTimeLeftToRight { get; }
        double ActuatorsSpikeFilterDegreesPerSecond { get; set; }
    }
}
