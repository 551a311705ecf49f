/*
 * Supplies settings for two side actuators with no default motor parameter override.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    public class SMC3_V2OutputSettingsNJMotionEvoLegacy : SMC3_V2OutputSettings
    {
        /// <summary>
        /// Excluded from JSON, so the null default is never serialized.
        /// </summary>
        [JsonIgnore]
        public override MotorsParameters DefaultMotorsParametersOverride => null;

        public SMC3_V2OutputSettingsNJMotionEvoLegacy()
        {

        }

        /// <summary>
        /// Doesn't call the base defaults, and needs at least two role entries. It sets actuator 0
        /// as left side and actuator 1 as right side, with actuator 1 reversed, and it turns
        /// auto-assignment off.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            ActuatorOrderingSettings.CurrentRoles[0].Role = ActuatorRole.LinearSideLeft;
            ActuatorOrderingSettings.CurrentRoles[0].ReverseDirection = false;

            ActuatorOrderingSettings.CurrentRoles[1].Role = ActuatorRole.LinearSideRight;
            ActuatorOrderingSettings.CurrentRoles[1].ReverseDirection = true;

            ActuatorOrderingSettings.ConfigurationDone = true;
            ActuatorOrderingSettings.AllowAutoAssign = false;
        }
    }
}
