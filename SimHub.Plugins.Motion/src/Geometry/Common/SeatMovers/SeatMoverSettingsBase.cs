/*
 * Holds the editable geometry of a two-actuator seat mover and solves actuator positions for a
 * pitch and roll pose. Changing any spacing or offset, or the Motors collection itself, reruns
 * AssignPositions. That method mirrors the motors across X, asks the subclass for the first
 * motor's neutral top-link point and lifts every other top link to the same height. RunSimulation
 * then rotates each neutral top-link point about the pivot, passes it to the subclass solver and
 * reports whether any actuator ended up invalid, optionally shrinking the pose until every
 * actuator is valid. Subclasses supply actuator creation, the shared actuator values, the neutral
 * height and the per-motor solve.
 */
using TaltaZa.Extensions;
using GameReaderCommon;

using Newtonsoft.Json;

using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.SeatMovers;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.SeatMovers
{
    public abstract class SeatMoverSettingsBase<TActuator> : GeometrySettingsBase, ISeatMoverSettings, IActuatorSafetyRange, IGeometrySettings
        where TActuator : IActuator
    {
        private SeatMoverSettingsBase<TActuator> simulationCopy;
        private double lastValidInputScale;

        /// <summary>
        /// Stored in percent: the simulation runner divides the geometry's value by 100 before
        /// using it, so the default 20 becomes 0.2.
        /// </summary>
        private double actuatorSafetyRangePercent = 20;

        public double ActuatorSafetyRangePercent
        {
            get => actuatorSafetyRangePercent;
            set
            {
                // Equal values return early so no change notification fires; the setters below use
                // the same guard.
                if (actuatorSafetyRangePercent == value)
                {
                    return;
                }
                actuatorSafetyRangePercent = value;
                OnDependentPropertyChanged(nameof(ActuatorSafetyRangePercent));
            }
        }

        /// <summary>
        /// Also in percent; the default 1 reaches the down-scaler as 0.01.
        /// </summary>
        private double actuatorSafetyRangePredictionPercent = 1;

        public double ActuatorSafetyRangePredictionPercent
        {
            get => actuatorSafetyRangePredictionPercent;
            set
            {
                if (actuatorSafetyRangePredictionPercent == value)
                {
                    return;
                }
                actuatorSafetyRangePredictionPercent = value;
                OnDependentPropertyChanged(nameof(ActuatorSafetyRangePredictionPercent));
            }
        }

        private double lastScale;

        /// <summary>
        /// Scale of the last pose the parameterless RunSimulation settled on: 1 when the full input
        /// was reachable, lower after each 0.05 step it had to take.
        /// </summary>
        public double LastScale
        {
            get => lastScale;
            private set
            {
                if (lastScale == value)
                {
                    return;
                }
                lastScale = value;
                OnDependentPropertyChanged(nameof(LastScale));
            }
        }

        private ActiveDownScaler ActiveDownScaler = new ActiveDownScaler();

        private bool runScaler = true;

        /// <summary>
        /// Marked JsonIgnore, so it is not saved with the settings; RunSimulation only shrinks an
        /// unreachable pose while this is true.
        /// </summary>
        [JsonIgnore]
        public bool RunScaler
        {
            get => runScaler;
            set
            {
                if (runScaler == value)
                {
                    return;
                }
                runScaler = value;
                OnDependentPropertyChanged(nameof(RunScaler));
            }
        }

        /// <summary>
        /// Raised at the end of every parameterless RunSimulation call, after SimulationError,
        /// LastScale and LastAcceptedInput are set, including when the pose stayed invalid.
        /// </summary>
        public event EventHandler SimulationUpdated;

        private double capacityUsage;

        [JsonIgnore]
        public double CapacityUsage
        {
            get => capacityUsage;
            private set
            {
                if (capacityUsage == value)
                {
                    return;
                }
                capacityUsage = value;
                OnDependentPropertyChanged(nameof(CapacityUsage));
            }
        }

        /// <summary>
        /// Reading MotorsEx sizes Motors to two actuators and numbers them; that side effect is the
        /// only purpose of this call.
        /// </summary>
        public override void InitDefaults()
        {
            _ = MotorsEx;
        }


        /// <summary>
        /// Reads Motors directly, so an index outside the current count throws instead of growing
        /// the list the way MotorsEx would.
        /// </summary>
        public IActuator GetActuator(int idx)
        {
            return Motors[idx];
        }

        public int GetActuatorCount()
        {
            return Motors.Count;
        }

        private List<double> OverflowSolution = new List<double>();

        /// <summary>
        /// Solves the actuators for SixDofInput. When the pose cannot be reached and RunScaler is
        /// on, the pose is scaled down in 5 % steps until it can; the pose reached, its scale and
        /// whether it failed are kept, then SimulationUpdated is raised.
        /// </summary>
        public void RunSimulation()
        {
            double scale = 1;
            // The first attempt uses a clone of the full input; each later attempt scales
            // SixDofInput itself, so the scaling never compounds.
            var input = SixDofInput.Clone();
            bool invalid = RunSimulation(input);
            // Example: if the pose only becomes reachable at 80 %, the loop tries 0.95, 0.90, 0.85
            // and 0.80 and then stops. If the pose never becomes reachable, the loop ends once
            // scale is no longer above 0.05, and the last attempt, still invalid, is what gets
            // stored.
            while (invalid && RunScaler && scale > 0.05)
            {
                scale -= 0.05;
                input = SixDofInput.ScalePrimary(scale);
                invalid = RunSimulation(input);
            }

            SimulationError = invalid;
            LastScale = scale;
            // Stored even when invalid is still true, so LastAcceptedInput is the last attempt and
            // not necessarily a reachable pose.
            LastAcceptedInput = input;
            SimulationUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected bool RunSimulation(SixDofInput input)
        {
            // Pitch is negated before converting degrees to radians; roll keeps its sign.
            var pitch = GeometryUtilities.DegreeToRadian(-input.Pitch);
            var roll = GeometryUtilities.DegreeToRadian(input.Roll);

            var pitchMatrix = DMatrix4x4.CreateRotationX(pitch);
            var rollMatrix = DMatrix4x4.CreateRotationY(roll);
            var linkTranslation = DMatrix4x4.CreateTranslation(0, 0, PivotToLinkZOffset);
            // Shifting by -PivotToLinkZOffset before the rotations and back afterwards makes them
            // turn about a point offset along Z by PivotToLinkZOffset instead of about the origin.
            var transformMatrix = DMatrix4x4.CreateTranslation(0, 0, -PivotToLinkZOffset) * pitchMatrix * rollMatrix * linkTranslation;
            // Overwritten on every solve, including each scaled retry, so it ends as the matrix of
            // the last pose tried.
            LastRotationMatrix = transformMatrix;

            bool isInvalid = false;

            foreach (var motor in Motors)
            {
                // Need to update the motors Z offset to be calculated correctly.
                var motorPos = motor.TopLinkConfig.NeutralPlatformPosition.ToDVector3();
                // Points are taken relative to the platform's neutral height before rotating and
                // then put back, so with zero pitch and roll the transform is the identity and
                // each motor is solved at exactly its neutral top-link position.
                motorPos.Z -= (float)PlatformDefaultZOffset;
                motorPos = DVector3.Transform(motorPos, transformMatrix);
                motorPos.Z += (float)PlatformDefaultZOffset;

                SolveAndUpdateMotorForPosition(motor, motorPos);

                // The solve above runs before this check for every motor, so all motors are
                // updated even after an earlier one was already invalid.
                isInvalid = isInvalid || motor.IsInvalid;
            }

            return isInvalid;
        }

        private bool configurationError;

        [JsonIgnore]
        public bool ConfigurationError
        {
            get => configurationError;
            protected set
            {
                if (configurationError == value)
                {
                    return;
                }
                configurationError = value;
                OnDependentPropertyChanged(nameof(ConfigurationError));
            }
        }

        [JsonIgnore]
        public SixDofInput SixDofInput { get; } = new SixDofInput();

        protected SimHub.Plugins.Motion.Core.TimeWatcher timeWatcher = new SimHub.Plugins.Motion.Core.TimeWatcher();

        private double motorsSpacing = 500;

        public double MotorsSpacing
        {
            get => motorsSpacing;
            set
            {
                if (motorsSpacing == value)
                {
                    return;
                }
                motorsSpacing = value;
                // Positions are recomputed before the change notification, so listeners already
                // see the new layout.
                AssignPositions();
                OnDependentPropertyChanged(nameof(MotorsSpacing));
            }
        }

        private double topLinkSpacing = 500;

        public double TopLinkSpacing
        {
            get => topLinkSpacing;
            set
            {
                if (topLinkSpacing == value)
                {
                    return;
                }
                topLinkSpacing = value;
                AssignPositions();
                OnDependentPropertyChanged(nameof(TopLinkSpacing));
            }
        }

        private double pivotToMotorYOffset = 250;

        public double PivotToMotorYOffset
        {
            get => pivotToMotorYOffset;
            set
            {
                if (pivotToMotorYOffset == value)
                {
                    return;
                }
                pivotToMotorYOffset = value;
                AssignPositions();
                OnDependentPropertyChanged(nameof(PivotToMotorYOffset));
            }
        }

        private bool motorsAreInFront = true;

        /// <summary>
        /// Flips the sign of the Y coordinate of both the motor positions and the top-link
        /// positions.
        /// </summary>
        public bool MotorsAreInFront
        {
            get => motorsAreInFront;
            set
            {
                if (motorsAreInFront == value)
                {
                    return;
                }
                motorsAreInFront = value;
                AssignPositions();
                OnDependentPropertyChanged(nameof(MotorsAreInFront));
            }
        }

        private double pivotToLinkZOffset = -70;

        public double PivotToLinkZOffset
        {
            get => pivotToLinkZOffset;
            set
            {
                if (pivotToLinkZOffset == value)
                {
                    return;
                }
                pivotToLinkZOffset = value;
                AssignPositions();
                OnDependentPropertyChanged(nameof(PivotToLinkZOffset));
            }
        }

        private double pivotToLinkYOffset = 250;

        public double PivotToLinkYOffset
        {
            get => pivotToLinkYOffset;
            set
            {
                if (pivotToLinkYOffset == value)
                {
                    return;
                }
                pivotToLinkYOffset = value;
                AssignPositions();
                OnDependentPropertyChanged(nameof(PivotToLinkYOffset));
            }
        }

        /// <summary>
        /// Rebuilds the whole layout from the current settings. Indexes are renumbered first
        /// because AssignPosition and AssignTopLinksPosition choose the X side from index parity,
        /// and each motor gets its common values before its positions.
        /// </summary>
        protected void AssignPositions()
        {
            var idx = 0;
            foreach (var motor in Motors)
            {
                motor.Index = idx;

                AssignActuatorsCommonValues(motor);
                AssignPosition(motor);
                AssignTopLinksPosition(motor);

                ++idx;
            }

            // Only the first motor's neutral top-link point is solved by the subclass; every other
            // motor reuses its lift height.
            if (Motors.Any())
            {
                var first = Motors[0];
                var firstTopLinkPos = GetDefaultMotorZOffset(first);

                first.TopLinkConfig.NeutralPlatformPosition = firstTopLinkPos ?? default;
                first.TopLinkConfig.CurrentPosition = firstTopLinkPos ?? default;
                // When no neutral point is found, the first top link falls back to (0, 0, 0) and
                // ConfigurationError is set.
                ConfigurationError = firstTopLinkPos is null;

                // Example: with the floor projection at Z 0, as AssignTopLinksPosition sets it,
                // and a neutral point at Z 120, da is 120. PlatformDefaultZOffset then becomes 120
                // and every other motor's floor projection is raised to Z 120. In the error case
                // both points are at Z 0, so da is 0.
                var da = first.TopLinkConfig.NeutralPlatformPosition.Z - first.TopLinkConfig.FloorProjection.Z;

                PlatformDefaultZOffset = da;

                foreach (var other in Motors.Skip(1))
                {
                    var pos = other.TopLinkConfig.FloorProjection;
                    pos.Z += da;
                    other.TopLinkConfig.NeutralPlatformPosition = pos;
                    other.TopLinkConfig.CurrentPosition = pos;
                }
            }

            simulationCopy = null;
            // Fires after every rebuild, including rebuilds triggered by changes to the Motors
            // collection.
            MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
        }


        public event EventHandler MotorPositionUpdated;

        private bool simulationError;

        [JsonIgnore]
        public bool SimulationError
        {
            get => simulationError;
            private set
            {
                if (simulationError == value)
                {
                    return;
                }
                simulationError = value;
                OnDependentPropertyChanged(nameof(SimulationError));
            }
        }

        [JsonIgnore]
        public virtual double FloorOffset => -50;

        private double platformDefaultZOffset;

        /// <summary>
        /// Neutral height of the top links above their floor projections. It is set only by
        /// AssignPositions, and RunSimulation uses it to rotate relative to the platform's own
        /// height.
        /// </summary>
        [JsonIgnore]
        public double PlatformDefaultZOffset
        {
            get => platformDefaultZOffset;
            private set
            {
                if (platformDefaultZOffset == value)
                {
                    return;
                }
                platformDefaultZOffset = value;
                OnDependentPropertyChanged(nameof(PlatformDefaultZOffset));
            }
        }

        private double seatZOffset = 100;

        /// <summary>
        /// The seat offsets only raise SeatOffsetUpdated; unlike the geometry values above, they do
        /// not rerun AssignPositions.
        /// </summary>
        public double SeatZOffset
        {
            get => seatZOffset;

            set
            {
                if (seatZOffset == value)
                {
                    return;
                }
                seatZOffset = value;
                OnSeatOffsetUpdated();
                OnDependentPropertyChanged(nameof(SeatZOffset));
            }
        }

        private double seatYOffset;

        public double SeatYOffset
        {
            get => seatYOffset;

            set
            {
                if (seatYOffset == value)
                {
                    return;
                }
                seatYOffset = value;
                OnSeatOffsetUpdated();
                OnDependentPropertyChanged(nameof(SeatYOffset));
            }
        }

        /// <summary>
        /// Every read of this getter asks SetSize for two entries, builds any missing ones with
        /// CreateDefaultActuator and renumbers the indexes. If the collection changes, the
        /// CollectionChanged handler from the constructor reruns AssignPositions.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TActuator> MotorsEx
        {
            get
            {
                Motors.SetSize(2, (i) => CreateDefaultActuator(i));
                var idx = 0;
                foreach (var motor in Motors)
                {
                    motor.Index = idx++;
                }
                return Motors;
            }
        }

        protected abstract TActuator CreateDefaultActuator(int actuatorIndex);

        public event EventHandler SeatOffsetUpdated;

        private void OnSeatOffsetUpdated()
        {
            SeatOffsetUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected void AssignPosition(TActuator motor)
        {
            // Even indexes go to negative X and odd ones to positive X. With the default spacing
            // of 500, motor 0 sits at X -250 and motor 1 at X 250. Both are at Y 250 when in front
            // or Y -250 behind, and at Z 0.
            var pX = motor.Index % 2 == 0 ? 1 : -1;
            var yM = MotorsAreInFront ? 1 : -1;
            motor.MotorPosition = new Point3D(-MotorsSpacing / 2.0 * pX, yM * PivotToMotorYOffset, 0);
        }

        protected void AssignTopLinksPosition(TActuator motor)
        {
            var pX = motor.Index % 2 == 0 ? 1 : -1;
            var yM = MotorsAreInFront ? 1 : -1;
            // Mirrored the same way using TopLinkSpacing and PivotToLinkYOffset; Z stays 0 here,
            // and AssignPositions later raises it to the neutral height.
            motor.TopLinkConfig.FloorProjection = new Point3D(-TopLinkSpacing / 2.0 * pX, yM * PivotToLinkYOffset, 0);
        }


        /// <summary>
        /// Shared geometry setup. Implement how each seat mover solves positions for its motors.
        /// </summary>
        protected abstract void AssignActuatorsCommonValues(TActuator motor);

        /// <summary>
        /// Solve and save motor IK data for a transformed platform position.
        /// </summary>
        protected abstract void SolveAndUpdateMotorForPosition(TActuator motor, DVector3 pos);

        /// <summary>
        /// Get the 3d point where the motor starts giving push.
        /// </summary>
        protected abstract Point3D? GetDefaultMotorZOffset(TActuator firstMotor);

        /// <summary>
        /// Starts as the identity, so readers see no rotation before the first solve.
        /// </summary>
        [JsonIgnore]
        public DMatrix4x4 LastRotationMatrix { get; private set; } = DMatrix4x4.Identity;

        /// <summary>
        /// This holds all settings that the seat manages that
        /// are not geometry dependent. Like limiting it's movements and
        /// getting the actual liftup height of the seat.
        /// </summary>
        public SimHub.Plugins.Motion.MotionCompensation._6DofData.SixDofsMotionCompensationSettings MotionCompensationSettings { get; } = new SimHub.Plugins.Motion.MotionCompensation._6DofData.SixDofsMotionCompensationSettings();

        /// <summary>
        /// Not marked JsonIgnore, unlike MotorsEx; the count is only forced to two by reads of
        /// MotorsEx or Actuators.
        /// </summary>
        public ObservableCollection<TActuator> Motors { get; } = new ObservableCollection<TActuator>();

        /// <summary>
        /// Goes through MotorsEx, so enumerating it also sizes and renumbers Motors.
        /// </summary>
        public IEnumerable<IActuator> Actuators => MotorsEx.Cast<IActuator>();

        protected SeatMoverSettingsBase()
        {
            // Any add, remove or replace in Motors rebuilds all positions. AssignPositions changes
            // only item properties, not the collection, so it does not trigger itself again.
            Motors.CollectionChanged += (s, e) => AssignPositions();
        }

        private SixDofInput lastAcceptedInput;

        public SixDofInput LastAcceptedInput
        {
            get => lastAcceptedInput;
            private set
            {
                // Notifies only when Equals reports a different value.
                if (Equals(lastAcceptedInput, value))
                {
                    return;
                }
                lastAcceptedInput = value;
                OnDependentPropertyChanged(nameof(LastAcceptedInput));
            }
        }
    }
}
