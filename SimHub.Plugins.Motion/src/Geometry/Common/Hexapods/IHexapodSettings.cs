/*
 * Hexapod settings contract combining geometry, simulation, speed-limit and safety-range settings
 * with indexed actuator access.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;

namespace SimHub.Plugins.Motion.Geometry.Common.Hexapods
{
    public interface IHexapodSettings : IGeometrySettings, ISimulationGeometry, ISpeedLimitSettings, IActuatorSafetyRange
    {
        IActuator GetActuator(int idx);
        int GetActuatorCount();
    }
}
