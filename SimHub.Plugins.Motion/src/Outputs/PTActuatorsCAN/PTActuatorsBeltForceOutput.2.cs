/*
 * Configures the PT actuator CAN output to drive only two belt motors. It freezes the mapping and
 * replaces the base review steps with a single required connection check. Its defaults put the
 * left and right belt roles on slots 7 and 8 with park position 0 and a park duration of 2000, and
 * UseMotor limits motor use to those two indices.
 */
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN
{
    class PTActuatorsBeltForceOutput : PTActuatorsCANOutput
    {
        public PTActuatorsBeltForceOutput() : base()
        {
            Settings.ActuatorOrderingSettings.FrozenMapping = true;
            // Removes the review steps the base constructor registered before adding only the
            // connection check.
            ReviewManager.Clear();

            ReviewManager.Register(ReviewKey.Controller_Connection, ReviewDefaultBehaviour.Required);
        }
        public override bool IsBeltOnly { get => false; }
        /// <summary>
        /// Does not call the base defaults. It sets the ordering flags directly and then fills
        /// slots 7 and 8, so CurrentRoles must already hold at least nine entries.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            Settings.ActuatorOrderingSettings.AllowAutoAssign = false;
            Settings.ActuatorOrderingSettings.ConfigurationDone = true;

            Settings.ActuatorOrderingSettings.CurrentRoles[7].Role = Outputs.ActuatorOrdering.ActuatorRole.BeltLeft;
            Settings.ActuatorOrderingSettings.CurrentRoles[7].ParkPosition = 0.0f;
            Settings.ActuatorOrderingSettings.CurrentRoles[8].Role = Outputs.ActuatorOrdering.ActuatorRole.BeltRight;
            Settings.ActuatorOrderingSettings.CurrentRoles[8].ParkPosition = 0.0f;

            Settings.ActuatorOrderingSettings.UseParkPosition = true;
            Settings.ActuatorOrderingSettings.FrozenMapping = true;

            Settings.ParkDuration = 2000;
        }
        protected override bool UseMotor(int idx)
        {
            return idx == 7 || idx == 8;
        }
        public override string Name => "PT-Actuator CAN BeltForce controller";
    }
}
