/*
 * Settings for a seat mover built on rotary cranks. They hold rod length, crank length, the
 * crank's center angle and its angular range, copy these to every actuator, and solve each motor's
 * angle for its target position. The minimum and maximum crank angles are computed from the center
 * angle and the range rather than stored.
 */
using System.Windows;
using System.Windows.Media.Media3D;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Rotary;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using SimHub.Plugins.Motion.Geometry.G2Actuators;

namespace SimHub.Plugins.Motion.Geometry.SeatMovers
{
    public class Geometry2DOFSeatMoverRotarySettings : SeatMoverSettingsBase<RotaryActuatorConfig>
    {
        /// <summary>
        /// Default values: 250 for the rod, 90 for the crank, 0 for the center angle and 85 for the
        /// angular range.
        /// </summary>
        private double _rodLength = 250;
        private double _crankLength = 90;
        private double _crankCenterAngle = 0;
        private double _rotaryAngularRange = 85;

        /// <summary>
        /// Arm length of Rotary 2DOF SeatMover
        /// </summary>
        public double RodLength
        {
            get => _rodLength;
            set { if (_rodLength == value) return; _rodLength = value; AssignPositions(); NotifyPropChanged(); }
        }

        public double CrankLength
        {
            get => _crankLength;
            set { if (_crankLength == value) return; _crankLength = value; AssignPositions(); NotifyPropChanged(); }
        }

        public double CrankCenterAngle
        {
            get => _crankCenterAngle;
            // Also raises change notifications for MinimumCrankAngle and MaximumCrankAngle,
            // because both are derived from this value.
            set { if (_crankCenterAngle == value) return; _crankCenterAngle = value; NotifyPropChanged(nameof(MinimumCrankAngle)); NotifyPropChanged(nameof(MaximumCrankAngle)); AssignPositions(); NotifyPropChanged(); }
        }

        /// <summary>
        /// Computed from the center angle and the range, so it is not serialized; a center of 0 and
        /// a range of 85 give -42.5 here and 42.5 for the maximum.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double MinimumCrankAngle => CrankCenterAngle - (RotaryAngularRange / 2d);

        [Newtonsoft.Json.JsonIgnore]
        public double MaximumCrankAngle => CrankCenterAngle + (RotaryAngularRange / 2d);

        public double RotaryAngularRange
        {
            get => _rotaryAngularRange;
            set { if (_rotaryAngularRange == value) return; _rotaryAngularRange = value; NotifyPropChanged(nameof(MinimumCrankAngle)); NotifyPropChanged(nameof(MaximumCrankAngle)); AssignPositions(); NotifyPropChanged(); }
        }

        protected override void SolveAndUpdateMotorForPosition(RotaryActuatorConfig motor, DVector3 pos)
        {
            // Unlike the linear settings, the solver needs RodLength passed in, because the
            // crank's angle must place the rod's far end at the target position.
            motor.UpdateMotorAngleFromTargetPosition(RodLength, pos);
        }

        /// <summary>
        /// The Z offset is chosen so that the first motor's default crank tip lies at RodLength
        /// from its top link's floor projection.
        /// </summary>
        protected override Point3D? GetDefaultMotorZOffset(RotaryActuatorConfig firstMotor)
        {
            return RenderingHelpers.ComputeZOffset(
                point1: firstMotor.GetDefaultCrankExtremity(),
                point2: firstMotor.TopLinkConfig.FloorProjection,
                distance: RodLength);
        }

        protected override void AssignActuatorsCommonValues(RotaryActuatorConfig motor)
        {
            motor.CrankDefaultRotation = CrankCenterAngle;
            motor.CrankRotationRange = RotaryAngularRange;
            motor.CrankLength = CrankLength;
        }

        /// <summary>
        /// Index 0 gets a reversed crank direction and a motor rotation of 180, and index 1 gets a
        /// normal direction and a rotation of 0. The array lookup only accepts indices 0 and 1.
        /// </summary>
        protected override RotaryActuatorConfig CreateDefaultActuator(int actuatorIndex)
        {
            return new RotaryActuatorConfig()
            {
                ReverseCrankDirection = actuatorIndex % 2 == 0, // arm pairs on reverse
                MotorRotation = new int[] { 180, 0 }[actuatorIndex] // counter reverse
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
