/*
 * Three-actuator preset on the single-port settings. Its manufacturer PID defaults are Kp 130, Ki
 * 3, Kd 4 and Ks 5. LoadDefaultSettings assigns left and right side linear roles and a
 * traction-loss role, reverses only the right side, and marks the ordering as configured with
 * auto-assignment turned off.
 */
using SimHub.Plugins.Motion.Models;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3_V2OutputSettingsH3P3H2P2 : SMC3_V2OutputSettings
    {
        [JsonIgnore]
        public override MotorsParameters DefaultMotorsParametersOverride
        {
            get
            {
                return new MotorsParameters()
                {
                    Kp = 130,
                    Ki = 3,
                    Kd = 4,
                    Ks = 5
                };
            }
        }
        /// <summary>
        /// Implicitly calls the parameterless base constructor, which sets three actuators, so
        /// CurrentRoles indices 0 to 2 exist.
        /// </summary>
        public SMC3_V2OutputSettingsH3P3H2P2()
        {
        }

        /// <summary>
        /// Writes role slots by fixed index. It relies on the three-actuator count from
        /// construction, since a shorter roles list would fail at index 2.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorRole.LinearSideLeft;
            ActuatorOrderingSettings.CurrentRoles[0].ReverseDirection = false;

            ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorRole.LinearSideRight;
            ActuatorOrderingSettings.CurrentRoles[1].ReverseDirection = true;

            ActuatorOrderingSettings.CurrentRoles[2].Role = ActuatorRole.SingleTractionLoss;
            ActuatorOrderingSettings.CurrentRoles[2].ReverseDirection = false;

            ActuatorOrderingSettings.ConfigurationDone = true;
            ActuatorOrderingSettings.AllowAutoAssign = false;
        }
    }
}
