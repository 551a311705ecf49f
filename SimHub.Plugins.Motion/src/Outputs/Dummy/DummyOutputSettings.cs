/*
 * Settings for the dummy output, which only passes the base actuator ordering settings the same
 * arguments (true, 10) as the generic outputs.
 */
using Simhub.Plugins.Motion.Models;
using TaltaZa;

namespace SimHub.Plugins.Motion.Outputs.Dummy
{
    public class DummyOutputSettings : ActuatorOrderingSettingsBase
    {
        public DummyOutputSettings() : base(true, 10)
        {
        }
    }
}
