/*
 * Holds the editable layout of a seat mover rig and turns it into actuator positions. Any change
 * to spacing, offsets, the front/back flag or the Motors collection calls AssignPositions. That
 * method re-indexes the actuators, mirrors motors and top links left/right by index parity,
 * derives the platform's neutral height from the first actuator and raises MotorPositionUpdated.
 * RunSimulation then tilts each top link's neutral point by the input's pitch and roll around that
 * height and passes it to the subclass solver. Subclasses supply the actuator type, its defaults,
 * its neutral height and its solver.
 */
using GameReaderCommon;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using TaltaZa.Extensions;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.SeatMovers {
    [AddINotifyPropertyChangedInterface]
    public abstract class SeatMoverSettingsBase<TActuator> : GeometrySettingsBase, ISeatMoverSettings, IActuatorSafetyRange where TActuator : IActuator {
        /// <summary>
        /// Percent values: SimulationRunner divides them by 100 before use, so the defaults become
        /// a 0.2 safety range and a 0.01 prediction range.
        /// </summary>
        public double ActuatorSafetyRangePercent { get; set; } = 20;
        public double ActuatorSafetyRangePredictionPercent { get; set; } = 1;

        [JsonIgnore]
        public SixDofInput SixDofInput { get; } = new SixDofInput();
        [JsonIgnore]
        public DMatrix4x4 LastRotationMatrix { get; private set; } = DMatrix4x4.Identity;
        public SixDofsMotionCompensationSettings MotionCompensationSettings { get; } = new SixDofsMotionCompensationSettings();
        public double LastScale { get; private set; }

        [JsonIgnore]
        public bool RunScaler { get; set; } = true;

        private ActiveDownScaler ActiveDownScaler = new ActiveDownScaler();
        private List<double> OverflowSolution = new List<double>();
        private SeatMoverSettingsBase<TActuator> simulationCopy;
        private double lastValidInputScale;

        public event EventHandler SimulationUpdated;

        [JsonIgnore]
        public double CapacityUsage { get; private set; } = 0;

        public ObservableCollection<TActuator> Motors { get; } = new ObservableCollection<TActuator>();

        protected SeatMoverSettingsBase() {
            // Any add, remove, move or replace in Motors re-runs the layout, so indices and
            // positions always follow collection order.
            this.Motors.CollectionChanged += (s, e) => this.AssignPositions();
        }

        public override void InitDefaults() {
            // The local is never read; only the MotorsEx getter's sizing and renumbering matter
            // here.
            var motors = this.MotorsEx; // Get motors to create two by default
        }


        public IActuator GetActuator(int idx) {
            // Indexes Motors directly, so an idx outside 0..Count-1 throws
            // ArgumentOutOfRangeException, and unlike Actuators this does not go through MotorsEx.
            return this.Motors[idx];
        }

        public int GetActuatorCount() {
            return this.Motors.Count;
        }

        /// <summary>
        /// Builds one transform from the input and applies it to every actuator. Pitch is negated
        /// for the rotation about X, roll is used as given about Y, and the two translations by
        /// PivotToLinkZOffset on either side move the pivot along Z. Returns true when at least one
        /// actuator reports IsInvalid.
        /// </summary>
        protected bool RunSimulation(SixDofInput input) {
            DMatrix4x4 transXPitCenter = DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(-input.Pitch));
            DMatrix4x4 transYRollCenter = DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(input.Roll));
            DMatrix4x4 transZYawCenter = DMatrix4x4.CreateTranslation(0, 0, this.PivotToLinkZOffset);
            DMatrix4x4 rotationMatrix = DMatrix4x4.CreateTranslation(0, 0, -this.PivotToLinkZOffset) * transXPitCenter * transYRollCenter * transZYawCenter;
            this.LastRotationMatrix = rotationMatrix;

            bool isError = false;
            foreach (var motor in this.Motors) {
                DVector3 topPos = motor.TopLinkConfig.NeutralPlatformPosition.ToDVector3();
                // Subtract the Z-offset before rotation so the rotation happens around the
                // platform's neutral height rather than the global zero axis.
                topPos.Z -= (float)this.PlatformDefaultZOffset;

                DVector3 topPositionRotated = DVector3.Transform(topPos, rotationMatrix);

                // Add the offset back to return to the global coordinate system for the solver
                topPositionRotated.Z += (float)this.PlatformDefaultZOffset;

                this.SolveAndUpdateMotorForPosition(motor, topPositionRotated);

                // Every motor is still solved after one turns invalid, because the OR is evaluated
                // after SolveAndUpdateMotorForPosition.
                isError = isError || motor.IsInvalid;
            }

            return isError;
        }

        public event EventHandler MotorPositionUpdated;

        public event EventHandler SeatOffsetUpdated;

        private void OnSeatOffsetUpdated() {
            this.SeatOffsetUpdated?.Invoke(this, EventArgs.Empty);
        }

        private double motorsSpacing = 500;
        private double topLinkSpacing = 500;
        private double pivotToMoveYOffset = 250;
        private bool motorsAreInFront = true;
        private double pivotToLinkZOffset = -70;
        private double pivotToLinkYOffset = 250;
        private double seatZOffset = 100;
        private double seatYOffset;

        protected void AssignPosition(TActuator motor) {
            // Even indices get side 1 and odd ones -1, so with MotorsSpacing 500 motor 0 sits at X
            // -250 and motor 1 at X 250. Y is +PivotToMotorYOffset when motors are in front and
            // its negative otherwise, and Z is 0.
            double side = motor.Index % 2 == 0 ? 1 : -1;
            double front = this.MotorsAreInFront ? 1 : -1;
            motor.MotorPosition = new Point3D(-this.MotorsSpacing / 2 * side, front * this.PivotToMotorYOffset, 0);
        }

        protected void AssignTopLinksPosition(TActuator motor) {
            // Same mirroring for the top-link floor projection, using TopLinkSpacing and
            // PivotToLinkYOffset; the Z of 0 set here feeds the height delta in AssignPositions.
            double side = motor.Index % 2 == 0 ? 1 : -1;
            double front = this.MotorsAreInFront ? 1 : -1;
            motor.TopLinkConfig.FloorProjection = new Point3D(-this.TopLinkSpacing / 2 * side, front * this.PivotToLinkYOffset, 0);
        }

        public double MotorsSpacing {
            get => this.motorsSpacing;
            set {
                // Every layout setter ignores an unchanged value; otherwise it rebuilds all
                // actuators, so one change moves the whole rig.
                if (this.motorsSpacing == value)
                    return;

                this.motorsSpacing = value;
                this.AssignPositions();
            }
        }

        public double TopLinkSpacing {
            get => this.topLinkSpacing;
            set {
                if (this.topLinkSpacing == value)
                    return;
                this.topLinkSpacing = value;
                this.AssignPositions();
            }
        }

        public double PivotToMotorYOffset {
            get => this.pivotToMoveYOffset;
            set {
                if (this.pivotToMoveYOffset == value)
                    return;
                this.pivotToMoveYOffset = value;
                this.AssignPositions();
            }
        }

        public bool MotorsAreInFront {
            get => this.motorsAreInFront;
            set {
                if (this.motorsAreInFront == value)
                    return;
                this.motorsAreInFront = value;
                this.AssignPositions();
            }
        }

        public double PivotToLinkZOffset {
            get => this.pivotToLinkZOffset;
            set {
                if (this.pivotToLinkZOffset == value)
                    return;
                this.pivotToLinkZOffset = value;
                this.AssignPositions();
            }
        }

        public double PivotToLinkYOffset {
            get => this.pivotToLinkYOffset;
            set {
                if (this.pivotToLinkYOffset == value)
                    return;
                this.pivotToLinkYOffset = value;
                this.AssignPositions();
            }
        }

        /// <summary>
        /// Indices are set before the abstract hooks and parity-based placement read them. The
        /// first motor's neutral point is computed only after every floor projection exists. With
        /// an empty Motors the height step is skipped and PlatformDefaultZOffset keeps its old
        /// value.
        /// </summary>
        protected void AssignPositions() {
            int idx = 0;
            foreach (var motor in this.Motors) {
                motor.Index = idx;

                this.AssignActuatorsCommonValues(motor);
                this.AssignPosition(motor);
                this.AssignTopLinksPosition(motor);
                idx++;
            }

            if (this.Motors.Any()) {
                var firstMotor = this.Motors[0];
                // The first motor's default Z offset is applied to the other motors' floor projections
                var defaultZOffset = this.GetDefaultMotorZOffset(firstMotor);
                firstMotor.TopLinkConfig.NeutralPlatformPosition = defaultZOffset.GetValueOrDefault();
                firstMotor.TopLinkConfig.CurrentPosition = defaultZOffset.GetValueOrDefault();
                // A null from GetDefaultMotorZOffset leaves the first motor at the default Point3D
                // and sets ConfigurationError; a value clears it.
                this.ConfigurationError = defaultZOffset == null;
                // With floor projections at Z 0, delta equals the neutral height: a neutral Z of
                // 320 gives PlatformDefaultZOffset 320 and lifts every other motor's floor
                // projection to Z 320.
                var delta = firstMotor.TopLinkConfig.NeutralPlatformPosition.Z - firstMotor.TopLinkConfig.FloorProjection.Z;
                this.PlatformDefaultZOffset = delta;
                foreach (var alt in this.Motors.Skip(1)) {
                    var zOffset = alt.TopLinkConfig.FloorProjection;
                    zOffset.Z += delta;

                    alt.TopLinkConfig.NeutralPlatformPosition = zOffset;
                    alt.TopLinkConfig.CurrentPosition = zOffset;
                }
            }

            this.simulationCopy = null;
            this.MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected abstract void AssignActuatorsCommonValues(TActuator motor);
        protected abstract void SolveAndUpdateMotorForPosition(TActuator motor, DVector3 pos);

        protected abstract Point3D? GetDefaultMotorZOffset(TActuator firstMotor);

        protected abstract TActuator CreateDefaultActuator(int actuatorIndex);

        [JsonIgnore]
        public bool SimulationError { get; private set; } = false;

        [JsonIgnore]
        public bool ConfigurationError { get; protected set; } = false;

        [JsonIgnore]
        public virtual double FloorOffset => -50;

        [JsonIgnore]
        public double PlatformDefaultZOffset { get; private set; }

        public double SeatZOffset {
            // Seat offsets only raise SeatOffsetUpdated and move no actuator.
            get => this.seatZOffset;
            set {
                if (this.seatZOffset == value)
                    return;
                this.seatZOffset = value;
                this.OnSeatOffsetUpdated();
            }
        }

        public double SeatYOffset {
            get => this.seatYOffset;
            set {
                if (this.seatYOffset == value)
                    return;
                this.seatYOffset = value;
                this.OnSeatOffsetUpdated();
            }
        }

        protected TimeWatcher timeWatcher = new TimeWatcher();

        [JsonIgnore]
        public ObservableCollection<TActuator> MotorsEx {
            get {
                // Each read calls SetSize with 2 and CreateDefaultActuator, then renumbers in
                // collection order, so readers never see stale indices.
                this.Motors.SetSize(2, this.CreateDefaultActuator);

                int counter = 0;
                foreach (var motor in this.Motors) {
                    motor.Index = counter++;
                }

                return this.Motors;
            }
        }

        /// <summary>
        /// Goes through MotorsEx, so enumeration gets the same sizing and renumbering.
        /// </summary>
        public IEnumerable<IActuator> Actuators => this.MotorsEx.Cast<IActuator>();

        public SixDofInput LastAcceptedInput { get; private set; }
    }
}
