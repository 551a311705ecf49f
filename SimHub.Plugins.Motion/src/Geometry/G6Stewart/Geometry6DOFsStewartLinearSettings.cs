/*
 * Settings for a linear hexapod. They hold the shared actuator length, stroke and diameter plus
 * front and rear hit boxes, and any change to these re-runs the base AssignPositions. The base
 * hooks are filled in here: new actuators are default configs, each one gets the common values
 * pushed in, solving sets an actuator's extension from its target position, and the default Z
 * offset comes from the first motor's geometry and the centered length.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Rotary;
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using SimHub.Plugins.Motion.Geometry.G4Actuators;
using SimHub.Plugins.Motion.Geometry.G6Stewart.UI;
using SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;
using SimHub.Plugins.Motion.Geometry.G6RotaryActuators;
using TaltaZa;
using static SimHub.Plugins.Motion.Geometry.GeometrySettingsBase;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart
{
    public class Geometry6DofsStewartLinearSettings : HexapodSettingsBase<LinearActuatorConfig>
    {
        public HitBox FrontHitBox { get; } = new HitBox(false);
        /// <summary>
        /// The rear box is built with true and a 300 length; the front box is built with false and
        /// its default length.
        /// </summary>
        public HitBox RearHitBox { get; } = new HitBox(true) { LenghtMm = 300 };

        public Geometry6DofsStewartLinearSettings()
        {
            // Any property change on either hit box repositions the actuators. The handlers stay
            // attached for the life of this instance.
            FrontHitBox.PropertyChanged += (s, e) => AssignPositions();
            RearHitBox.PropertyChanged += (s, e) => AssignPositions();
        }

        /// <summary>
        /// Builds a new collection on each read, holding the same two hit box instances.
        /// </summary>
        public override ObservableCollection<HitBox> HitBoxes => new ObservableCollection<HitBox>() { FrontHitBox, RearHitBox };

        protected override void SolveAndUpdateMotorForPosition(LinearActuatorConfig motor, DVector3 pos)
        {
            motor.UpdateExtensionFromTargetPosition(pos);
        }

        protected override Point3D? GetDefaultMotorZOffset(LinearActuatorConfig firstMotor)
        {
            // The Z offset is derived from the first motor's base position, its top link floor
            // projection and the centered length.
            return RenderingHelpers.ComputeZOffset(firstMotor.MotorPosition, firstMotor.TopLinkConfig.FloorProjection, ActuatorCenteredLength);
        }

        protected override void AssignActuatorsCommonValues(LinearActuatorConfig motor)
        {
            motor.ActuatorCenteredLength = ActuatorCenteredLength;
            motor.ActuatorTotalStroke = ActuatorTotalStroke;
            motor.ActuatorDiameter = ActuatorDiameter;
        }

        protected override LinearActuatorConfig CreateDefaultActuator(int actuatorIndex) => new LinearActuatorConfig();

        public double ActuatorCenteredLength
        {
            get => _actuatorCenteredLength;
            set
            {
                // Each of these setters ignores an equal value. Otherwise it repositions the
                // actuators before raising PropertyChanged, so listeners see the updated
                // actuators.
                if (_actuatorCenteredLength == value) return;
                _actuatorCenteredLength = value;
                AssignPositions();
                OnPropertyChanged(nameof(ActuatorCenteredLength));
            }
        }
        public double ActuatorTotalStroke
        {
            get => _actuatorTotalStroke;
            set
            {
                if (_actuatorTotalStroke == value) return;
                _actuatorTotalStroke = value;
                AssignPositions();
                OnPropertyChanged(nameof(ActuatorTotalStroke));
            }
        }
        public double ActuatorDiameter
        {
            get => _actuatorDiameter;
            set
            {
                if (_actuatorDiameter == value) return;
                _actuatorDiameter = value;
                AssignPositions();
                OnPropertyChanged(nameof(ActuatorDiameter));
            }
        }



        /// <summary>
        /// Calls straight through to the base implementation.
        /// </summary>
        protected new void AssignPositions() => base.AssignPositions();

        /// <summary>
        /// Defaults: centered length 500, stroke 150, diameter 80.
        /// </summary>
        private double _actuatorCenteredLength = 500;
        private double _actuatorTotalStroke = 150;
        private double _actuatorDiameter = 80;

        /// <summary>
        /// Fixed floor offset for this geometry.
        /// </summary>
        public override double FloorOffset => -10;
    }
}
