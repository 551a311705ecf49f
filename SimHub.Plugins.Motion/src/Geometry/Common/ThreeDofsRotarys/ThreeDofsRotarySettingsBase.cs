/*
 * Holds the settings for a motion platform with six actuators and turns a six-degree-of-freedom
 * input pose into per-actuator solutions. Changes to a spacing, to the motor collection or to any
 * motor's rotation lead to AssignPositions. That call lays the actuators out along two equilateral
 * triangles, one at the base and one for the top links, and derives the neutral platform height.
 * RunSimulation composes a transform from the pose and the center of rotation, applies it to every
 * top link's neutral point and hands each result to the subclass solver. Pose bounds are computed
 * lazily: each axis is stepped outward on cloned settings until the simulation runner reports a
 * scale below 1. Bounds are dropped after every re-layout or center-of-rotation change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Diagnostics;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.AxisLimitingV2;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using SimHub.Plugins.Motion.Models;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.Common.ThreeDofsRotarys
{
    /// <summary>
    /// Subclasses supply the actuator factory, the per-actuator solver and the first motor's
    /// neutral top position; everything else about layout, simulation and bounds lives here.
    /// </summary>
    public abstract class ThreeDofsRotarySettingsBase<TActuator> : GeometrySettingsBase, ISimulationGeometry, ILinearSpeedLimit, IAngularSpeedLimit, IThreeDofsRotarySettings, IActuatorSafetyRange
        where TActuator : IActuator
    {
        #region Fields

        /// <summary>
        /// Used only when UseAsync is set, so that bursts of layout requests collapse into one
        /// AssignPositionsCore run 50 ms after the last request.
        /// </summary>
        private readonly ThrottleDebounceDispatcher _assignPositionDebouncer = new ThrottleDebounceDispatcher();
        private static readonly TimeSpan AssignPositionDebounceDelay = TimeSpan.FromMilliseconds(50);

        #endregion

        #region Fields - Backing

        /// <summary>
        /// Persisted defaults. The public setters raise PropertyChanged only when the value really
        /// changes, using exact double comparison.
        /// </summary>
        private double actuatorsSpikeFilterDegreesPerSecond = 50;
        private double actuatorsLinearSpeedLimitMmPerSecond = 500;
        private double actuatorSafetyRangePercent = 20;
        private double actuatorSafetyRangePredictionPercent = 5;
        private bool runScaler = true;
        private bool _configurationError;
        private string? _configurationErrorMessage;
        private SixDofInput? _sixDofInputHighBound;
        private SixDofInput? _sixDofInputLowBound;
        /// <summary>
        /// The spacing values set the triangle side lengths in AssignPositionsCore. With these
        /// defaults the base side is 650*2+320 = 1620 and the top side is 770*2+35 = 1575.
        /// </summary>
        private double _motorsSpacing = 650;
        private double _motorToMotorLinksSpacing = 320;
        private double _topMotorToMotorLinksSpacing = 35;
        private double _topLinksSpacing = 770;
        /// <summary>
        /// Starts true so that no layout runs while the constructor fills the motor list;
        /// CreateOrAllocateMotors clears it.
        /// </summary>
        private bool _isLoading = true;
        private bool _simulationError;
        /// <summary>
        /// Height of the neutral platform above the top links' floor projections, taken from the
        /// first motor during layout and used by Simulate.
        /// </summary>
        private double _platformDefaultZOffset;

        private bool _useAsync;

        /// <summary>
        /// Seat offsets only raise SeatOffsetUpdated; they do not re-layout actuators or reset
        /// bounds.
        /// </summary>
        private double _seatZOffset = -150;
        private double _seatYOffset;
        private SixDofInput? _lastAcceptedInput;

        #endregion

        #region Properties

        public double ActuatorsSpikeFilterDegreesPerSecond
        {
            get => actuatorsSpikeFilterDegreesPerSecond;
            set
            {
                if (this.actuatorsSpikeFilterDegreesPerSecond == value)
                {
                    return;
                }

                this.actuatorsSpikeFilterDegreesPerSecond = value;
                this.RaisePropertyChanged();
            }
        }

        public double ActuatorsLinearSpeedLimitMmPerSecond
        {
            get => actuatorsLinearSpeedLimitMmPerSecond;
            set
            {
                if (this.actuatorsLinearSpeedLimitMmPerSecond == value)
                {
                    return;
                }

                this.actuatorsLinearSpeedLimitMmPerSecond = value;
                this.RaisePropertyChanged();
            }
        }

        public double ActuatorSafetyRangePercent
        {
            get => this.actuatorSafetyRangePercent;
            set
            {
                if (this.actuatorSafetyRangePercent == value)
                {
                    return;
                }

                this.actuatorSafetyRangePercent = value;
                this.RaisePropertyChanged();
            }
        }

        public double ActuatorSafetyRangePredictionPercent
        {
            get => this.actuatorSafetyRangePredictionPercent;
            set
            {
                if (this.actuatorSafetyRangePredictionPercent == value)
                {
                    return;
                }

                this.actuatorSafetyRangePredictionPercent = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reports the scale from the most recent run of this instance's own SimulationRunner, not
        /// from the runners used for bounds.
        /// </summary>
        [JsonIgnore] public double LastScale => SimulationRunner.LastScale;

        [JsonIgnore]
        public bool RunScaler
        {
            get => this.runScaler;
            set
            {
                if (this.runScaler == value)
                {
                    return;
                }

                this.runScaler = value;
                this.RaisePropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// No extra defaults are needed; the field initializers already hold them.
        /// </summary>
        public override void InitDefaults()
        {
        }

        /// <summary>
        /// Runs the shared runner on the live SixDofInput with the final flag false; bound search
        /// in Evaluate passes true instead.
        /// </summary>
        public void RunSimulation(ITimeData? timeData = null) => this.SimulationRunner.RunSimulation(this, this.SixDofInput, timeData, false);

        /// <summary>
        /// Returns the largest absolute usage percent across motors, or 0 with no motors. For
        /// usages of -80 and 60 the result is 80.
        /// </summary>
        public double GetMotorsUsage()
        {
            double value = 0;
            for (int i = 0; i < this.Motors.Count; i++)
            {
                double usage = Math.Abs(this.Motors[i].GetUsagePercent());
                if( usage > value ) 
                    value = usage;
            }
            return value;
        }
        public double GetHitBoxScore()
        {
            return 0;
        }

        public double GetSingularityScore()
        {
            return 0;
        }

        #region Events

        public event EventHandler? MotorPositionUpdated;

        #endregion

        #region ISimulationGeometry Members

        [JsonIgnore] public SimulationRunner SimulationRunner { get; } = new();

        /// <summary>
        /// Returns true when the pose is rejected. fromCor and toCor bracket the product so that
        /// the rotations act about the configured center of rotation rather than the origin. Pitch
        /// is negated and applied about X, roll about Y, and sway, surge and heave form the
        /// translation.
        /// </summary>
        public bool RunSimulation(SixDofInput input)
        {
            var rotX = DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(-input.Pitch));
            var rotY = DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(input.Roll));
            var rotationMatrix = rotX * rotY;

            var toCor = DMatrix4x4.CreateTranslation(this.CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                this.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(),
                this.CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());
            var fromCor = DMatrix4x4.CreateTranslation(-this.CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                -this.CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(),
                -this.CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());

            var motionMatrix = DMatrix4x4.CreateTranslation(input.Sway, input.Surge, input.Heave);
            var hapticsPose = input.GetHapticsPose();
            // Haptic heave is rotated by the main rotation, so it pushes along the tilted
            // platform's vertical. With zero pitch and roll it stays a pure Z offset.
            var centerOfRotationOffsetInBodyFrame = DVector3.Transform(new DVector3(0, 0, hapticsPose.Heave), rotationMatrix);
            var hapticsMotionMatrix = DMatrix4x4.CreateTranslation(centerOfRotationOffsetInBodyFrame);
            var hapticRotX = DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(-hapticsPose.Pitch));
            var hapticRotY = DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(hapticsPose.Roll));
            var hapticsRotationMatrix = hapticRotX * hapticRotY;

            // The order of the factors matters: swapping them changes which motion is applied in
            // which frame.
            var finalMatrix = fromCor * motionMatrix * rotationMatrix * hapticsMotionMatrix * hapticsRotationMatrix * toCor;
            return Simulate(finalMatrix);
        }

        /// <summary>
        /// Stores the matrix for TryPromoteResultsFrom, then solves every actuator even after one
        /// is already invalid, because the solve call comes before the || test.
        /// </summary>
        private bool Simulate(DMatrix4x4 finalMatrix)
        {
            this.LastRotationMatrix = finalMatrix;
            bool ret = false;
            for (int i = 0; i < this.Motors.Count; i++)
            {
                var motor = this.Motors[i];


                // Each neutral top point is lowered by PlatformDefaultZOffset before the transform
                // and raised again after it, so the transform acts relative to the neutral
                // platform height. For example, with an offset of 400, a neutral Z of 400 is
                // transformed at 0 and shifted back by 400.
                var pos = (motor.TopLinkConfig.NeutralPlatformPosition).ToDVector3();
                pos.Z -= (float)this.PlatformDefaultZOffset;

                pos = DVector3.Transform(pos, finalMatrix);
                pos.Z += (float)this.PlatformDefaultZOffset;

                this.SolveAndUpdateMotorForPosition(motor, pos);
                ret = ret || motor.IsInvalid;
            }

            EvaluateSingularities();
            EvaluateHitBoxes(finalMatrix);
            // Scores of 1 or more also reject the pose, alongside any invalid actuator.
            ret = ret || this.GetHitBoxScore() >= 1;
            ret = ret || this.GetSingularityScore() >= 1;

            return ret;

        }


        /// <summary>
        /// Returns false when the other geometry is a different closed generic type or has a
        /// different motor count. Otherwise it re-solves this instance's actuators with the other's
        /// last matrix and returns what Simulate returns.
        /// </summary>
        public bool TryPromoteResultsFrom(ISimulationGeometry other)
        {
            if (other is not ThreeDofsRotarySettingsBase<TActuator> threeDofsRotarySettingsBase)
            {
                return false;
            }

            if (threeDofsRotarySettingsBase.Motors.Count != this.Motors.Count)
            {
                return false;
            }

            return this.Simulate(threeDofsRotarySettingsBase.LastRotationMatrix);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Identity until the first Simulate call; TryPromoteResultsFrom reads it from the other
        /// instance.
        /// </summary>
        [JsonIgnore]
        public DMatrix4x4 LastRotationMatrix { get; private set; } = DMatrix4x4.Identity;

        /// <summary>
        /// The constructor subscribes to its PropertyChanged, so any center-of-rotation edit raises
        /// CORUpdated and discards cached bounds.
        /// </summary>
        public CenterOfRotationOffsetBase CenterOfRotationOffset { get; } = new();
        public SixDofsMotionCompensationSettings MotionCompensationSettings { get; } = new();

        [JsonIgnore] public SixDofInput SixDofInput { get; } = new();

        /// <summary>
        /// Written by AssignPositionsCore when no initial pose can be found or when the safety
        /// perimeter touches an actuator in the neutral pose.
        /// </summary>
        [JsonIgnore] public bool ConfigurationError { get => this._configurationError; protected set 
            {
                if (this._configurationError == value)
                {
                    return;
                }

                this._configurationError = value;
                this.RaisePropertyChanged();
            }
        }

        [JsonIgnore] public string? ConfigurationErrorMessage
        {
            get => this._configurationErrorMessage;
            protected set
            {
                if (string.Equals(this._configurationErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._configurationErrorMessage = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reading either bound may block while EnsureBounds runs the whole bound search on the
        /// calling thread's behalf.
        /// </summary>
        [JsonIgnore] public SixDofInput? SixDofInputLowBound
        {
            get
            {
                this.EnsureBounds();
                return this._sixDofInputLowBound;
            }
            private set
            {
                this._sixDofInputLowBound = value;
                this.RaisePropertyChanged();
            }
        }

        [JsonIgnore] public SixDofInput? SixDofInputHighBound
        {
            get
            {
                this.EnsureBounds();
                return this._sixDofInputHighBound;
            }
            private set
            {
                this._sixDofInputHighBound = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Returns at once only when both bounds are cached. Otherwise it starts one task per axis
        /// (heave, pitch and roll), and each task sets a different property on the shared low and
        /// high inputs, so their writes do not overlap. The caller waits for all of them. The
        /// results go straight into the fields, so no change notification is raised here.
        /// </summary>
        public void EnsureBounds()
        {
            if (this._sixDofInputLowBound != null && this._sixDofInputHighBound != null)
            {
                return;
            }
            var inputLowBound = new SixDofInput();
            var inputHighBound = new SixDofInput();
            var timer = Stopwatch.StartNew();

            int mode = 0;

            var boundsTasks = new List<Task>();

            boundsTasks.Add(Task.Run(() => this.Evaluate(inputLowBound, inputHighBound,
                (j, v) => j.Heave = v)));
            if (mode != 0)
            {
                Task.WaitAll(boundsTasks.ToArray());
            }

            boundsTasks.Add(Task.Run(() => this.Evaluate(inputLowBound, inputHighBound,
                (j, v) => j.Pitch = v)));
            if (mode != 0)
            {
                Task.WaitAll(boundsTasks.ToArray());
            }

            boundsTasks.Add(Task.Run(() => this.Evaluate(inputLowBound, inputHighBound,
                (j, v) => j.Roll = v)));
            if (mode != 0)
            {
                Task.WaitAll(boundsTasks.ToArray());
            }
            Task.WaitAll(boundsTasks.ToArray());
            timer.Stop();

            this._sixDofInputLowBound = inputLowBound;
            this._sixDofInputHighBound = inputHighBound;
        }

        /// <summary>
        /// Searches one axis in both directions at once. Each direction uses its own JSON clone and
        /// its own SimulationRunner, so neither touches this instance's motors. The value moves in
        /// 0.25 steps for up to 4000 steps, which reaches ±1000 at most.
        /// </summary>
        private void Evaluate(SixDofInput inputLowBound, SixDofInput inputHighBound, Action<SixDofInput, double> setter)
        {
            var taskNeg = Task.Run(() =>
            {
                var runner = new SimulationRunner();
                var copy = this.JsonCloneSimpleSameType(this.GetType()) as ISimulationGeometry;
                double rangeNeg = 0;
                for (int i = 0; i < 4000; i++)
                {
                    rangeNeg -= 0.25;
                    var testInput = new SixDofInput();
                    setter.Invoke(testInput, rangeNeg);
                    runner.RunSimulation(copy!, testInput, null, true);
                    // The bound is written before the scale check, so it ends on the first step
                    // where the runner scales the pose below 1. For example, if scale first drops
                    // at 12.25, the bound is 12.25. If the scale never drops, the bound is ±1000.
                    setter.Invoke(inputLowBound, rangeNeg);
                    if (runner.LastScale < 1)
                    {
                        break;
                    }

                }
            });


            var taskPos = Task.Run(() =>
            {
                var runner1 = new SimulationRunner();
                var copyPos = this.JsonCloneSimpleSameType(this.GetType()) as ISimulationGeometry;
                double rangePos = 0;
                for (int i = 0; i < 4000; i++)
                {
                    rangePos += 0.25;
                    var testInput = new SixDofInput();
                    setter.Invoke(testInput, rangePos);
                    runner1.RunSimulation(copyPos!, testInput, null, true);
                    setter.Invoke(inputHighBound, rangePos);
                    if (runner1.LastScale < 1)
                    {
                        break;
                    }

                }
            });

            Task.WaitAll(taskNeg, taskPos);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called for each motor during layout, before its base and top positions are assigned.
        /// </summary>
        protected abstract void AssignActuatorsCommonValues(TActuator motor);

        /// <summary>
        /// Must solve the actuator for the transformed top point; Simulate then reads
        /// motor.IsInvalid.
        /// </summary>
        protected abstract void SolveAndUpdateMotorForPosition(TActuator motor, DVector3 pos);

        /// <summary>
        /// Places the base of motor 0 to 5 along one base triangle edge: pairs 0-1 use v0→v2, pairs
        /// 2-3 use v2→v1 and pairs 4-5 use v1→v0. Even indices sit MotorsSpacing from the first
        /// vertex, and odd ones sit MotorToMotorLinksSpacing further on. With the defaults that
        /// gives 650 and 970 on a 1620 edge, centered on 810. Other indices are left unplaced.
        /// </summary>
        protected void AssignPosition(TActuator motor, Point3D[] vertices)
        {
            var index = motor.Index;
            var couples = new[] { (0, 2), (0, 2), (2, 1), (2, 1), (1, 0), (1, 0) };

            if (index < 0 || index >= couples.Length)
                return;

            var (i0, i1) = couples[index];

            var motorsSpacingValue = this.MotorsSpacing + index % 2 * this.MotorToMotorLinksSpacing;
            motor.MotorPosition = RenderingHelpers.MoveAlongVector(vertices[i0], vertices[i1], motorsSpacingValue);
        }

        
        protected abstract Point3D? GetDefaultMotorZOffset(TActuator firstMotor);

        
        /// <summary>
        /// Places the top-link floor projection for motor 0 to 5: pairs 0-1 use top edge v1→v0,
        /// pairs 2-3 use v2→v1 and pairs 4-5 use v0→v2. Here the even index gets the extra gap, so
        /// the defaults give 805 for index 0 and 770 for index 1 on a 1575 edge, centered on 787.5.
        /// Only FloorProjection is set; the neutral height comes later in AssignPositionsCore.
        /// </summary>
        protected void AssignTopLinksPosition(TActuator motor, Point3D[] vertices)
        {
            Point3D position;
            position = default;

            var index = motor.Index; // 0 .. 1 .. 2 .. 3 .. 4 .. 5
            var couples = new[] { (1, 0), (2, 1), (0, 2) };

            if (index < 0 || index >= (couples.Length * 2))
                return;

            var motorsSpacingValue = TopLinksSpacing + ((index + 1)) % 2 * TopMotorToMotorLinksSpacing;
            var (i0, i1) = couples[index / 2];

            position = RenderingHelpers.MoveAlongVector(vertices[i0], vertices[i1], motorsSpacingValue);

            motor.TopLinkConfig.FloorProjection = position;
        }

        #region Motors

        /// <summary>
        /// Each spacing setter re-lays out the actuators before raising its change notification.
        /// </summary>
        public double MotorsSpacing
        {
            get => this._motorsSpacing;

            set
            {
                if (this._motorsSpacing == value)
                {
                    return;
                }

                this._motorsSpacing = value;
                this.AssignPositions();
                RaisePropertyChanged();
            }
        }

        public double MotorToMotorLinksSpacing
        {
            get => this._motorToMotorLinksSpacing;

            set
            {
                if (this._motorToMotorLinksSpacing == value)
                {
                    return;
                }

                this._motorToMotorLinksSpacing = value;
                this.AssignPositions();
                RaisePropertyChanged();
            }
        }

        public double TopMotorToMotorLinksSpacing
        {
            get => this._topMotorToMotorLinksSpacing;

            set
            {
                if (this._topMotorToMotorLinksSpacing == value)
                {
                    return;
                }

                this._topMotorToMotorLinksSpacing = value;
                this.AssignPositions();
                RaisePropertyChanged();
            }
        }

        public double TopLinksSpacing
        {
            get => this._topLinksSpacing;

            set
            {
                if (this._topLinksSpacing == value)
                {
                    return;
                }

                this._topLinksSpacing = value;
                this.AssignPositions();
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Any add, remove or replace triggers AssignPositions through the handler attached in the
        /// constructor.
        /// </summary>
        public ObservableCollection<TActuator> Motors { get; } = new();

        /// <summary>
        /// After deserialization, motors are topped up and renumbered through MotorsEx and then
        /// laid out once.
        /// </summary>
        protected override void Deserialized(System.Runtime.Serialization.StreamingContext context)
        {
            this.CreateOrAllocateMotors();
        }

        /// <summary>
        /// IsLoading is held true while MotorsEx fills the collection, so the collection and
        /// rotation handlers cannot start a layout part-way. A single AssignPositions runs at the
        /// end. MotorsEx is read only for its side effects.
        /// </summary>
        private void CreateOrAllocateMotors()
        {
            this.IsLoading = true;
            _ = this.MotorsEx;
            this.IsLoading = false;
            this.AssignPositions();
        }

        /// <summary>
        /// Clearing first stops deserialized motors from being appended after the six that the
        /// constructor created.
        /// </summary>
        protected override void Deserializing(System.Runtime.Serialization.StreamingContext context)
        {
            this.Motors.Clear();
        }

        #endregion

        #region IsLoading

        public bool IsLoading
        {
            get => this._isLoading;
            set
            {
                if (this._isLoading == value)
                {
                    return;
                }

                this._isLoading = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// CreateOrAllocateMotors runs before the CollectionChanged handler is attached, so filling
        /// the list does not cause extra layouts. It also calls the abstract hooks, which therefore
        /// run before any subclass constructor body.
        /// </summary>
        protected ThreeDofsRotarySettingsBase()
        {
            this.CreateOrAllocateMotors();

            this.Motors.CollectionChanged += (s, e) => { this.AssignPositions(); };

            this.CenterOfRotationOffset.PropertyChanged += (s, e) => { this.OnCORUpdated(); };

            // Pitch limits are configured per direction, while roll and heave are limited in both
            // directions together.
            this.AxisLimitingSettings = new (this, (MotionAxis.PitchDegrees, LimitDirection.Negative),
                (MotionAxis.PitchDegrees, LimitDirection.Positive),
                (MotionAxis.RollDegrees, LimitDirection.Both),
                (MotionAxis.HeaveMm, LimitDirection.Both));
        }

        public AxisLimitingSettingsV2 AxisLimitingSettings { get; }

        /// <summary>
        /// Does nothing while deserializing or loading. In async mode the work is debounced by 50
        /// ms and then marshalled synchronously onto the WPF Application's dispatcher; otherwise it
        /// runs immediately on the caller's thread.
        /// </summary>
        protected void AssignPositions()
        {
            if (this.IsDeserializing || this.IsLoading)
            {
                return;
            }

            if (this.UseAsync)
            {
                this._assignPositionDebouncer.Schedule(AssignPositionDebounceDelay, () =>
                {
                    Application.Current.Dispatcher.Invoke(() => this.AssignPositionsCore());
                });
            }
            else
            {
                this.AssignPositionsCore();
            }
        }

        /// <summary>
        /// Not persisted, so a loaded instance starts with synchronous layout.
        /// </summary>
        [JsonIgnore]
        public bool UseAsync
        {
            get => this._useAsync;
            set
            {
                if (this._useAsync == value)
                {
                    return;
                }

                this._useAsync = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Holds the lock on the SimulationRunner instance for the whole re-layout, and raises
        /// MotorPositionUpdated only after releasing it. The steps must run in this order: index
        /// and place every motor, fix the first motor's neutral pose, spread its height to the
        /// other motors, snapshot the initial clearances, then invalidate cached results.
        /// </summary>
        public void AssignPositionsCore()
        {
            lock (SimulationRunner)
            {
                // Calculate once the vertices for the 2 equilateral triangles
                var vertices = RenderingHelpers.ComputeTriangleVertices((this.MotorsSpacing * 2) + this.MotorToMotorLinksSpacing);
                var topVertices =
                    RenderingHelpers.ComputeTriangleVerticesBottomUp((this.TopLinksSpacing * 2) + this.TopMotorToMotorLinksSpacing);

                // Indices follow the current collection order, even if a motor had another index
                // before.
                int i = 0;
                foreach (var motor in this.Motors)
                {
                    motor.IsAutomaticPlacement = true;
                    motor.Index = i;
                    this.AssignActuatorsCommonValues(motor);
                    this.AssignPosition(motor, vertices);
                    this.AssignTopLinksPosition(motor, topVertices);
                    i++;
                }

                if (this.Motors.Any())
                {
                    var firstMotor = this.Motors[0];

                    // A null result flags a configuration error and leaves the first motor at the
                    // origin, which then drives the height delta below.
                    var targetPosition = this.GetDefaultMotorZOffset(firstMotor) ;
                    firstMotor.TopLinkConfig.NeutralPlatformPosition = targetPosition ?? new Point3D();
                    firstMotor.TopLinkConfig.CurrentPosition = targetPosition ?? new Point3D();

                    this.ConfigurationError = targetPosition == null;
                    if (this.ConfigurationError)
                    {
                        this.ConfigurationErrorMessage = "Could not compute a valid initial pose.";
                        this.ConfigurationError = true;
                    }

                    // Only the Z part of the first motor's rise above its floor projection is
                    // used. Every other motor gets the same height above its own projection, so
                    // the neutral platform is level.
                    Vector3D delta = firstMotor.TopLinkConfig.NeutralPlatformPosition - firstMotor.TopLinkConfig.FloorProjection;
                    this.PlatformDefaultZOffset = delta.Z;

                    foreach (var motor in this.Motors.Skip(1))
                    {
                        Point3D position = motor.TopLinkConfig.FloorProjection;
                        position.Z += delta.Z;
                        motor.TopLinkConfig.NeutralPlatformPosition = position;
                        motor.TopLinkConfig.CurrentPosition = position;
                    }

                    // Singularity and hit-box evaluation run only with exactly six motors.
                    if( this.Motors.Count == 6) this.EvaluateSingularities();
                    if (this.Motors.Count == 6) EvaluateHitBoxes(DMatrix4x4.Identity);
                    for (int i1 = 0; i1 < this.Motors.Count; i1++)
                    {
                        // The neutral-pose singularity angle and hit-box distance are stored as
                        // the reference values. A missing distance counts as 0, so it is not
                        // treated as a collision.
                        var motor = this.Motors[i1] as ActuatorBase;
                        motor.InitialSingularityAngle = motor.SingularityAngle;
                        motor.InitialDistanceToHitBox = motor.DistanceToHitBox;
                        var isSafetyPerimeterHittingActuator = (motor.InitialDistanceToHitBox?.SignedDistance ?? 0) < 0;

                        // Only checked while no earlier error is set, so a failed initial pose
                        // keeps its own message.
                        if (!this.ConfigurationError)
                        {
                            this.ConfigurationErrorMessage = "Safety perimeter is hitting one or more actuators in neutral pose.";
                            this.ConfigurationError |= isSafetyPerimeterHittingActuator;
                        }
                    }
                }

                // Both the runner's copy and the bounds depend on the old layout, so they are
                // discarded here.
                this.SimulationRunner.ClearCopy();
                this.ResetBounds();
            }

            this.MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void EvaluateHitBoxes(DMatrix4x4 transform)
        {
        }

        /// <summary>
        /// Nulling both fields makes the next bound read run EnsureBounds again. The notifications
        /// let bindings re-read the bounds, which starts that search.
        /// </summary>
        private void ResetBounds()
        {
            this.SimulationRunner.ClearCopy();
            this._sixDofInputLowBound = null;
            this._sixDofInputHighBound = null;
            this.RaisePropertyChanged(nameof(this.SixDofInputLowBound));
            this.RaisePropertyChanged(nameof(this.SixDofInputHighBound));
        }

        public event EventHandler? CORUpdated;
        public event EventHandler? SeatOffsetUpdated;

        /// <summary>
        /// Listeners are told before the bounds are reset.
        /// </summary>
        private void OnCORUpdated()
        {
            this.CORUpdated?.Invoke(this, EventArgs.Empty);
            this.ResetBounds();
        }

        private void OnSeatOffsetUpdated()
        {
            this.SeatOffsetUpdated?.Invoke(this, EventArgs.Empty);
        }

        [JsonIgnore]
        public bool SimulationError
        {
            get => this._simulationError;
            private set
            {
                if (this._simulationError == value)
                {
                    return;
                }

                this._simulationError = value;
                this.RaisePropertyChanged();
            }
        }

        [JsonIgnore] public virtual double FloorOffset=> -50;

        [JsonIgnore] public virtual ObservableCollection<HitBox> HitBoxes { get; } = new ();

        /// <summary>
        /// Set only by AssignPositionsCore, from the first motor's neutral height delta.
        /// </summary>
        [JsonIgnore]
        public double PlatformDefaultZOffset
        {
            get => this._platformDefaultZOffset;
            private set
            {
                if (this._platformDefaultZOffset == value)
                {
                    return;
                }

                this._platformDefaultZOffset = value;
                RaisePropertyChanged();
            }
        }

        public double SeatZOffset
        {
            get => this._seatZOffset;
            set
            {
                if (this._seatZOffset == value)
                {
                    return;
                }

                this._seatZOffset = value;
                OnSeatOffsetUpdated();

                RaisePropertyChanged();
            }
        }

        public double SeatYOffset
        {
            get => this._seatYOffset;
            set
            {
                if (this._seatYOffset == value)
                {
                    return;
                }

                this._seatYOffset = value;
                OnSeatOffsetUpdated();

                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// The getter has side effects. It sizes the list with CreateDefaultActuator as the factory
        /// and numbers the motors in collection order. Removing the handler before adding it keeps
        /// exactly one subscription per motor, however often the getter runs.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TActuator> MotorsEx
        {
            get
            {
                this.Motors.SetSize(6, this.CreateDefaultActuator);

                var i = 0;
                foreach (var motor in this.Motors)
                {
                    motor.Index = i++;
                    motor.MotorRotationChanged -= Motor_MotorRotationChanged;
                    motor.MotorRotationChanged += Motor_MotorRotationChanged;
                }

                return this.Motors;
            }
        }

        /// <summary>
        /// Any motor rotation change goes through AssignPositions, so it also respects loading,
        /// deserializing and async debouncing.
        /// </summary>
        private void Motor_MotorRotationChanged(object? sender, EventArgs e)
        {
            this.AssignPositions();
        }

        /// <summary>
        /// Indexes the collection directly, so an index outside the motor count throws.
        /// </summary>
        public IActuator GetActuator(int idx)
        {
            return this.Motors[idx];
        }

        public int GetActuatorCount()
        {
            return this.Motors.Count;
        }

        /// <summary>
        /// Uses object.Equals, so the change test depends on whether SixDofInput overrides
        /// equality.
        /// </summary>
        public SixDofInput? LastAcceptedInput
        {
            get => this._lastAcceptedInput;
            private set
            {
                if (Equals(this._lastAcceptedInput, value))
                {
                    return;
                }

                this._lastAcceptedInput = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Receives the position in the list the new actuator will take.
        /// </summary>
        protected abstract TActuator CreateDefaultActuator(int actuatorIndex);
        private void EvaluateSingularities()
        {
        }

        #endregion
    }
}
