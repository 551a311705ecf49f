/*
 * Lets settings announce, through ActuatorUseChanged, a change in which actuators they use.
 */
using System;

namespace SimHub.Plugins.Motion.Outputs
{
    public interface IActuatorComsummerSettings
    {
        event EventHandler ActuatorUseChanged;
    }
}
