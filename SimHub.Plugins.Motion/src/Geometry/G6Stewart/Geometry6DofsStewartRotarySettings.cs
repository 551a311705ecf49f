/*
 * Holds the shared rod length, crank length, crank center angle and angular range of a
 * six-actuator platform driven by rotary cranks. It supplies the base class hooks that build
 * default actuators, copy these shared values into each one, solve a motor's angle for a target
 * point and compute a default Z offset. Each setter ignores an unchanged value; otherwise it
 * recomputes positions and raises change notifications.
 */
using Newtonsoft.Json;
using IComparable = System.IComparable;

using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Rotary;
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;

using System.Windows.Media.Media3D;
using SimHub.Plugins.Motion.Core.Maths;
using System;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart
{
    public class Geometry6DofsStewartRotarySettings : HexapodSettingsBase<RotaryActuatorConfig>
    {
        private double _rodLength = 560.0;
        private double _crankLength = 90.0;
        private double _crankCenterAngle = 28.0;
        private double _rotaryAngularRange = 85.0;

        protected override void SolveAndUpdateMotorForPosition(RotaryActuatorConfig motor, DVector3 pos)
        {
            motor.UpdateMotorAngleFromTargetPosition(RodLength, pos);
        }

        protected override Point3D? GetDefaultMotorZOffset(RotaryActuatorConfig firstMotor)
        {
            // Only the first motor is used: the offset comes from its crank tip at the default
            // rotation, its top link's floor projection and the rod length.
            return RenderingHelpers.ComputeZOffset(firstMotor.GetDefaultCrankExtremity(), firstMotor.TopLinkConfig.FloorProjection, RodLength);
        }

        protected override void AssignActuatorsCommonValues(RotaryActuatorConfig motor)
        {
            motor.CrankDefaultRotation = CrankCenterAngle;
            motor.CrankRotationRange = RotaryAngularRange;
            motor.CrankLength = CrankLength;
            motor.RodLength = RodLength;
        }

        protected override RotaryActuatorConfig CreateDefaultActuator(int actuatorIndex)
        {
            var rotMotor = new RotaryActuatorConfig();
            // Odd indices (1, 3, 5) get a reversed crank direction, so in each pair that shares a
            // mounting rotation one crank turns the other way.
            rotMotor.ReverseCrankDirection = actuatorIndex % 2 == 1;
            // Indices pair up on three rotations: 0 and 1 get 30, 2 and 3 get 270, and 4 and 5 get
            // 150. An index outside 0 to 5 throws IndexOutOfRangeException.
            rotMotor.MotorRotation = new[] { 30, 30, 270, 270, 150, 150 }[actuatorIndex];
            return rotMotor;
        }

        public double RodLength
        {
            get => _rodLength;
            set
            {
                if (_rodLength == value) return;
                _rodLength = value;
                AssignPositions();
                NotifyPropertyChanged(nameof(RodLength));
            }
        }

        public double CrankLength
        {
            get => _crankLength;
            set
            {
                if (_crankLength == value) return;
                _crankLength = value;
                AssignPositions();
                NotifyPropertyChanged(nameof(CrankLength));
            }
        }

        public double CrankCenterAngle
        {
            get => _crankCenterAngle;
            set
            {
                if (_crankCenterAngle == value) return;
                _crankCenterAngle = value;
                // The derived minimum and maximum angles depend on this value, so they are
                // notified too, before positions are recomputed.
                NotifyPropertyChanged(nameof(MinimumCrankAngle));
                NotifyPropertyChanged(nameof(MaximumCrankAngle));
                AssignPositions();
                NotifyPropertyChanged(nameof(CrankCenterAngle));
            }
        }

        /// <summary>
        /// With the defaults, a center of 28 and a range of 85 give a minimum of 28 − 42.5 = −14.5
        /// and a maximum of 70.5. Neither value is written to JSON.
        /// </summary>
        [JsonIgnore]
        public double MinimumCrankAngle => CrankCenterAngle - RotaryAngularRange / 2;

        [JsonIgnore]
        public double MaximumCrankAngle => CrankCenterAngle + RotaryAngularRange / 2;

        public double RotaryAngularRange
        {
            get => _rotaryAngularRange;
            set
            {
                if ( _rotaryAngularRange == value) return;
                _rotaryAngularRange = value;
                NotifyPropertyChanged(nameof(MinimumCrankAngle));
                NotifyPropertyChanged(nameof(MaximumCrankAngle));
                AssignPositions();
                NotifyPropertyChanged(nameof(RotaryAngularRange));
            }
        }

        protected new void AssignPositions()
        {
            base.AssignPositions();
        }

    }
}
