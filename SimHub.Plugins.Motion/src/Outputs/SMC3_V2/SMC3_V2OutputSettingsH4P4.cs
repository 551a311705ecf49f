/*
 * Four-actuator preset on the single-port settings, using the same PID defaults as the other
 * presets. LoadDefaultSettings assigns rear-right and rear-left corner roles, a traction-loss role
 * and a front-centre role, and reverses the direction of all four. It then marks the ordering as
 * configured and disables auto-assignment, so the assignment is not redone automatically.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3_V2OutputSettingsH4P4: SMC3_V2OutputSettings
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
        /// Passing 4 sizes the ordering for four actuators, which LoadDefaultSettings needs because
        /// it writes index 3.
        /// </summary>
        public SMC3_V2OutputSettingsH4P4() : base(4)
        {
        }

        /// <summary>
        /// Slot order is rear right, rear left, traction loss, then front centre, and every slot
        /// has ReverseDirection set to true.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorRole.LinearCornerRearRight;
            ActuatorOrderingSettings.CurrentRoles[0].ReverseDirection = true;     

            ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorRole.LinearCornerRearLeft;
            ActuatorOrderingSettings.CurrentRoles[1].ReverseDirection = true;

            ActuatorOrderingSettings.CurrentRoles[2].Role = ActuatorRole.SingleTractionLoss;
            ActuatorOrderingSettings.CurrentRoles[2].ReverseDirection = true;

            ActuatorOrderingSettings.CurrentRoles[3].Role = ActuatorRole.LinearFrontCenter;
            ActuatorOrderingSettings.CurrentRoles[3].ReverseDirection = true;

            ActuatorOrderingSettings.ConfigurationDone = true;
            ActuatorOrderingSettings.AllowAutoAssign = false;
        }
    }
}
