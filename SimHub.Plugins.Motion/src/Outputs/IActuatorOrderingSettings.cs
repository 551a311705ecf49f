/*
 * Gives settings access to their actuator ordering settings object.
 */
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Outputs
{
    public interface IActuatorOrderingSettings
    {
        ActuatorOrderingSettings ActuatorOrderingSettings { get; }
    }
}
