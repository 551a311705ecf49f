/*
 * Settings for a seat mover built on linear actuators. They hold the centered length and total
 * stroke, copy both to every actuator, and solve each actuator's extension for its target
 * position.
 */
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using System.Windows.Media.Media3D;
using System.Windows;
using SimHub.Plugins.Motion.Geometry.SeatMovers;
using SimHub.Plugins.Motion.Geometry.G2Actuators;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers
{
    public class Geometry2DOFSeatMoverLinearSettings : SeatMoverSettingsBase<LinearActuatorConfig>
    {
        /// <summary>
        /// Defaults used until the user changes them: 500 for the centered length and 150 for the
        /// total stroke.
        /// </summary>
        private double _actuatorCenteredLength = 500;
        private double _actuatorTotalStroke = 150;

        public double ActuatorCenteredLength
        {
            get => _actuatorCenteredLength;
            // Setting an equal value returns early. Any other value recomputes the positions
            // before notifying, so listeners see the updated geometry.
            set { if (_actuatorCenteredLength == value) return; _actuatorCenteredLength = value; AssignPositions(); NotifyPropChanged(); }
        }

        public double ActuatorTotalStroke
        {
            get => _actuatorTotalStroke;
            set { if (_actuatorTotalStroke == value) return; _actuatorTotalStroke = value; AssignPositions(); NotifyPropChanged(); }
        }

        public override double FloorOffset => -10d;

        protected override void SolveAndUpdateMotorForPosition(LinearActuatorConfig motor, DVector3 pos)
        {
            motor.UpdateExtensionFromTargetPosition(pos);
        }

        /// <summary>
        /// The Z offset is chosen so that the first motor's position lies at ActuatorCenteredLength
        /// from its top link's floor projection.
        /// </summary>
        protected override Point3D? GetDefaultMotorZOffset(LinearActuatorConfig firstMotor)
        {
            return RenderingHelpers.ComputeZOffset(
                point1: firstMotor.MotorPosition,
                point2: firstMotor.TopLinkConfig.FloorProjection,
                distance: ActuatorCenteredLength);
        }

        protected override void AssignActuatorsCommonValues(LinearActuatorConfig motor)
        {
            motor.ActuatorCenteredLength = ActuatorCenteredLength;
            motor.ActuatorTotalStroke = ActuatorTotalStroke;
        }

        protected override LinearActuatorConfig CreateDefaultActuator(int actuatorIndex)
        {
            return new LinearActuatorConfig()
            {

            };
        }

        /// <summary>
        /// Delegates to the base AssignPositions, and the property setters above call it.
        /// </summary>
        protected void AssignPositions()
        {
            base.AssignPositions();
        }
    }
}
