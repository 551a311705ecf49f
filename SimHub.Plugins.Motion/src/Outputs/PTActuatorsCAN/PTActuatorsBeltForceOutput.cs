/*
 * Variant of the CAN actuator output limited to the two belt motors at indices 7 and 8. It freezes
 * the role mapping both in the constructor and when defaults load. It replaces the base class
 * review steps with a single connection check. Both belt roles are set to park at 0.
 */
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    internal class PTActuatorsBeltForceOutput : PTActuatorsCANOutput
    {
        public PTActuatorsBeltForceOutput() : base()
        {
            // Set here as well as in LoadDefaultSettings, so the mapping is frozen even when
            // defaults are never loaded.
            Settings.ActuatorOrderingSettings.FrozenMapping = true;

            // Clears whatever the base constructor registered, leaving the connection as the only
            // review step.
            ReviewManager.Clear();
            ReviewManager.Register(Setup.Review.ReviewKey.Controller_Connection, Setup.Review.ReviewDefaultBehaviour.Required);
        }

        public override bool IsBeltOnly => false;

        /// <summary>
        /// Does not call the base, so only the fields set here change, and roles other than 7 and 8
        /// keep their prior values.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;
            Settings.ActuatorOrderingSettings.CurrentRoles[7].Role = ActuatorRole.BeltLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[7].ParkPosition = 0;
            Settings.ActuatorOrderingSettings.CurrentRoles[8].Role = ActuatorRole.BeltRight;
            Settings.ActuatorOrderingSettings.CurrentRoles[8].ParkPosition = 0;
            Settings.ActuatorOrderingSettings.UseParkPosition = true;
            Settings.ActuatorOrderingSettings.FrozenMapping = true;
            Settings.ParkDuration = 2000;
        }

        /// <summary>
        /// Indices 7 and 8 are the slots given belt roles in LoadDefaultSettings.
        /// </summary>
        protected override bool UseMotor(int idx)
        {
            return idx == 7 || idx == 8;
        }

        public override string Name { get { return "PT-Actuator CAN BeltForce controller"; } }
    }
}
