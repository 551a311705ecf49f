/*
 * Holds four-corner geometry settings for linear actuators: a centred length, total stroke and
 * diameter shared by all of them, with defaults of 815, 270 and 80. Changing any shared value
 * recomputes the actuator positions through the base class and then raises the change
 * notification. The base class calls the overrides to create each actuator, copy the shared values
 * onto it, solve its extension for a target point and find the default motor Z offset.
 */
using System.Timers;
using System.Windows.Media.Media3D;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear;
using SimHub.Plugins.Motion.Geometry.Common.FourDofs;

namespace SimHub.Plugins.Motion.Geometry.FourDofs
{
    public class GeometryFourDofsLinearSettings : FourDofsettingsBase<LinearActuatorConfig>
    {
        private double actuatorCenteredLength = 815d;
        private double actuatorTotalStroke = 270d;
        private double actuatorDiameter = 80d;

        public GeometryFourDofsLinearSettings()
        {
        
        }

        protected override void SolveAndUpdateMotorForPosition(LinearActuatorConfig motor, DVector3 pos)
        {
            // Solves a linear actuator by setting its extension from the target point.
            motor.UpdateExtensionFromTargetPosition(pos);
        }

        protected override Point3D? GetDefaultMotorZOffset(LinearActuatorConfig firstMotor)
        {
            // Default Z offset is computed from the first motor's base position, its top link
            // floor projection and the shared centred length.
            return RenderingHelpers.ComputeZOffset(firstMotor.MotorPosition, firstMotor.TopLinkConfig.FloorProjection, ActuatorCenteredLength);
        }

        protected override void  AssignActuatorsCommonValues(LinearActuatorConfig motor)
        {
            // Copies the three shared dimensions onto one actuator so all actuators match.
            motor.ActuatorCenteredLength= ActuatorCenteredLength;
            motor.ActuatorTotalStroke= ActuatorTotalStroke;
            motor.ActuatorDiameter= ActuatorDiameter;
        }

        protected override LinearActuatorConfig CreateDefaultActuator(int actuatorIndex)
        {
            // The index is not used; every actuator starts from a default config.
            return new LinearActuatorConfig();
        }

        public double ActuatorCenteredLength
        {
            get => actuatorCenteredLength; 
            set
            {
                // Equal values return early, so no position recompute and no notification happen.
                if (actuatorCenteredLength == value) { return; }
                actuatorCenteredLength = value; 
                // Positions are recomputed before listeners are notified, so handlers see updated
                // geometry.
                AssignPositions();
                OnPropertyChanged(nameof(ActuatorCenteredLength));
            }
        }

        public double ActuatorTotalStroke
        {
            get => actuatorTotalStroke; 
            set
            {
                if (actuatorTotalStroke == value) { return; }
                actuatorTotalStroke = value; 
                AssignPositions();
                OnPropertyChanged(nameof(ActuatorTotalStroke));
            }
        }

        public double ActuatorDiameter
        {
            get => actuatorDiameter; 
            set
            {
                if (actuatorDiameter == value) { return; }
                actuatorDiameter = value; 
                AssignPositions();
                OnPropertyChanged(nameof(ActuatorDiameter));
            }
        }

        /// <summary>
        /// Forwards to the base implementation; it is not marked override.
        /// </summary>
        protected   void AssignPositions()
        {
            base.AssignPositions();
        }

        public override double FloorOffset => -10;
    }

}
