/*
 * Holds the editable settings of a six-actuator motion platform and turns a six-degree-of-freedom
 * pose into per-actuator positions. Spacing changes, motor changes and rotation events all go
 * through AssignPositions, which (optionally debounced onto the UI dispatcher) lays out the lower
 * and upper joints on two triangles, derives the neutral platform height from the first motor and
 * records neutral singularity angles and hit-box distances. RunSimulation builds a transform about
 * the centre-of-rotation offset, and Simulate moves every top joint with it, asks the subclass to
 * solve each actuator and flags the pose invalid. EnsureBounds lazily searches per-axis travel
 * limits on cloned copies, and ResetBounds discards them whenever the layout or centre of rotation
 * changes.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.Common.Hexapods
{
    public abstract class HexapodSettingsBase<TActuator>
         : GeometrySettingsBase, ISimulationGeometry, IAngularSpeedLimit, ILinearSpeedLimit, IHexapodSettings
                             where TActuator : IActuator
    {
        #region BaseGeometry
        /// <summary>
        /// Called for every motor at the start of each layout pass in AssignPositionsCore, before
        /// its lower and upper points are placed.
        /// </summary>
        protected abstract void AssignActuatorsCommonValues(TActuator motor);

        /// <summary>
        /// Called by Simulate once per motor with the transformed world position of its top joint;
        /// the implementation must update the motor, including IsInvalid, which Simulate folds into
        /// its result.
        /// </summary>
        protected abstract void SolveAndUpdateMotorForPosition(TActuator motor, DVector3 pos);
        /// <summary>
        /// Must return the neutral top-joint point for motor 0; AssignPositionsCore derives every
        /// other motor's neutral height from it, and a null result sets ConfigurationError.
        /// </summary>
        protected abstract Point3D? GetDefaultMotorZOffset(TActuator firstMotor);

        /// <summary>
        /// Factory MotorsEx passes to SetSize when Motors has fewer than six entries; the argument
        /// is the new entry's position in the collection.
        /// </summary>
        protected abstract TActuator CreateDefaultActuator(int actuatorIndex);
        #endregion

        #region Initialization
        /// <summary>
        /// Nothing to set here; defaults come from field initialisers and the constructor.
        /// </summary>
        public override void InitDefaults()
        {
        }
        #endregion Initialization

        #region Run simulation
        public void RunSimulation(ITimeData timeData = null)
        {
            // Feeds the shared SimulationRunner with this geometry and the live SixDofInput
            // instance, so callers update SixDofInput before calling this.
            SimulationRunner.RunSimulation(this, SixDofInput, timeData);
        }
        #endregion Simulation Run

        #region MotorStatsAndServitudes
        /// <summary>
        /// Returns the largest absolute usage percent over all motors, so a single motor near its
        /// limit dominates; an empty collection gives 0.
        /// </summary>
        public double GetMotorsUsage()
        {
            var usage = 0.0;
            for (int i = 0; i < Motors.Count; i++)
            {
                var motor = Motors[i];
                var motorUsage = Math.Abs(motor.GetUsagePercent());
                if (motorUsage > usage)
                {
                    usage = motorUsage;
                }
            }
            return usage;
        }

        /// <summary>
        /// Worst-case hit-box score over motors that are ActuatorBase and have both a neutral and a
        /// current distance; other motors are skipped, and no such motor gives 0.
        /// </summary>
        public double GetHitBoxScore()
        {
            var score = 0.0;
            for (int i = 0; i < Motors.Count; i++)
            {
                var motor = Motors[i];
                var actuator = motor as ActuatorBase;

                if (actuator != null)
                {
                    if (actuator.InitialDistanceToHitBox != null && actuator.DistanceToHitBox != null)
                    {
                        // The neutral signed distance minus 0.1, the value 0 and the current
                        // signed distance go to MathExtensions.Offset; Simulate treats a maximum
                        // of 1 or more as a failed pose.
                        var lastScore = TaltaZa.Extensions.MathExtensions.Offset(actuator.InitialDistanceToHitBox.SignedDistance - 0.1, 0, actuator.DistanceToHitBox.SignedDistance, false);

                        if (lastScore > score)
                            score = lastScore;
                    }
                }
            }

            return score;
        }
        /// <summary>
        /// Worst-case singularity score over ActuatorBase motors, comparing each motor's current
        /// angle with its neutral angle and SingularityLimit; Simulate treats 1 or more as a failed
        /// pose.
        /// </summary>
        public double GetSingularityScore()
        {
            var score = 0.0;
            for (int i = 0; i < Motors.Count; i++)
            {
                var motor = Motors[i];
                var actuator = motor as ActuatorBase;

                if (actuator != null)
                {
                    // Absolute values are used, so tilting either side of the platform plane
                    // counts the same; the angles are in degrees, as EvaluateSingularities
                    // computes them.
                    var lastScore = TaltaZa.Extensions.MathExtensions.Offset(Math.Abs(actuator.InitialSingularityAngle) - 0.1, SingularityLimit, Math.Abs(actuator.SingularityAngle), false);

                    if (lastScore > score)
                        score = lastScore;
                }
            }

            return score;
        }
        /// <summary>
        /// Passed to MathExtensions.Offset as its second argument when scoring singularities;
        /// default 10.
        /// </summary>
        private double _singularityLimit = 10.0;
        public double SingularityLimit
        {
            get => _singularityLimit;
            set
            {
                if (_singularityLimit == value)
                    return;
                _singularityLimit = value;
                RaisePropertyChanged(this, nameof(SingularityLimit));
            }
        }
        #endregion

        #region Runtime
        /// <summary>
        /// Returns true when the pose is invalid, not when it succeeded; the result comes straight
        /// from Simulate.
        /// </summary>
        public bool RunSimulation(SixDofInput input)
        {
            var rotYaw = DMatrix4x4.CreateRotationZ(GeometryUtilities.DegreeToRadian(input.Yaw));
            // Pitch is negated about X while roll about Y and yaw about Z keep their sign, so
            // positive inputs follow the platform's sign convention rather than the raw axis
            // rotation.
            var rotPitch = DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(-input.Pitch));
            var rotRoll = DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(input.Roll));
            var combinedRotationMatrix = rotPitch * rotRoll * rotYaw;

            // cor and negCor bracket the whole product so the rotations and translations are
            // applied relative to the centre-of-rotation offset rather than the model origin.
            var cor = DMatrix4x4.CreateTranslation(
                CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(),
                CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());

            var negCor = DMatrix4x4.CreateTranslation(
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(),
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());

            // Sway maps to X, surge to Y and heave to Z, matching the right, front and top offsets
            // used for the centre of rotation.
            var motion = DMatrix4x4.CreateTranslation(input.Sway, input.Surge, input.Heave);

            // Haptics
            var tempPose = input.GetHapticsPose();

            // Extract heave (Z offset)
            var heaveMatrix = DMatrix4x4.CreateTranslation(
                DVector3.Transform(new DVector3(0, 0, tempPose.Heave), combinedRotationMatrix)
            );

            // Extract pitch & roll
            var pitchMatrix = DMatrix4x4.CreateRotationX(
                GeometryUtilities.DegreeToRadian(-tempPose.Pitch)
            );
            // Only heave, pitch and roll of the haptics pose are used; the haptic heave vector is
            // rotated by the main rotation so it follows the tilted platform, not world Z.
            var rollMatrix = DMatrix4x4.CreateRotationY(
                GeometryUtilities.DegreeToRadian(tempPose.Roll)
            );
            var tempRotationMatrix = pitchMatrix * rollMatrix;

            // Compose final transform
            var finalMatrix = negCor * motion * combinedRotationMatrix * heaveMatrix * tempRotationMatrix * cor;

            return Simulate(finalMatrix);
        }

        /// <summary>
        /// LastRotationMatrix is stored first so TryPromoteResultsFrom can replay exactly this
        /// transform on another instance.
        /// </summary>
        private bool Simulate(DMatrix4x4 finalMatrix)
        {
            LastRotationMatrix = finalMatrix;

            var isInvalid = false;
            for (int i = 0; i < Motors.Count; i++)
            {
                var motor = Motors[i];

                var pos = motor.TopLinkConfig.NeutralPlatformPosition.ToDVector3();
                // Lowering by PlatformDefaultZOffset before transforming and raising after makes
                // the transform act at the height of the floor projections, since that offset is
                // motor 0's neutral Z minus its floor projection Z.
                pos.Z -= (float)PlatformDefaultZOffset;
                // Apply the combined linear and rotational transforms using Transform.
                pos = DVector3.Transform(pos, finalMatrix);
                pos.Z += (float)PlatformDefaultZOffset;

                SolveAndUpdateMotorForPosition(motor, pos);

                // Every motor is still solved after one fails, so each keeps an up-to-date state;
                // the flag only accumulates.
                isInvalid = isInvalid || motor.IsInvalid;
            }

            // Singularity angles and hit-box distances must be computed after all motors are
            // solved because both read the positions just updated.
            EvaluateSingularities();

            EvaluateHitBoxes(finalMatrix);

            isInvalid = isInvalid || GetHitBoxScore() >= 1;
            isInvalid = isInvalid || GetSingularityScore() >= 1;

            return isInvalid;
        }

        /// <summary>
        /// Replays the other instance's last transform on this one's motors; returns false without
        /// simulating on a type or motor-count mismatch, otherwise the same invalid flag Simulate
        /// returns.
        /// </summary>
        public bool TryPromoteResultsFrom(ISimulationGeometry other)
        {
            if (other is not HexapodSettingsBase<TActuator> hexapod)
                return false;

            if (hexapod.Motors.Count != Motors.Count)
                return false;

            return Simulate(hexapod.LastRotationMatrix);
        }
        #endregion Runtime

        /// <summary>
        /// Coalesces bursts of AssignPositions calls in async mode so only the last one within 50
        /// ms runs the full layout.
        /// </summary>
        private readonly ThrottleDebounceDispatcher _assignPositionDebouncer = new ThrottleDebounceDispatcher();
        private static readonly TimeSpan AssignPositionDebounceDelay = TimeSpan.FromMilliseconds(50);

        #region ICenterOfRotationOffset
        /// <summary>
        /// Identity until the first Simulate call.
        /// </summary>
        [JsonIgnore]
        public DMatrix4x4 LastRotationMatrix { get; private set; } = DMatrix4x4.Identity;

        #endregion ICenterOfRotationOffset
        public MotionCompensation._6DofData.SixDofsMotionCompensationSettings MotionCompensationSettings { get; } = new MotionCompensation._6DofData.SixDofsMotionCompensationSettings();

        /// <summary>
        /// Serialized list of actuators; MotorsEx is the JSON-ignored view that also pads it to six
        /// and hooks events.
        /// </summary>
        public ObservableCollection<TActuator> Motors { get; } = new ObservableCollection<TActuator>();

        [JsonIgnore]
        public virtual ObservableCollection<HitBox> HitBoxes { get; } = new ObservableCollection<HitBox>();

        /// <summary>
        /// Motors are allocated before the handlers below are attached, and IsLoading starts true,
        /// so the initial fill never triggers a layout per added motor.
        /// </summary>
        protected HexapodSettingsBase()
        {
            CreateOrAllocateMotors();

            Motors.CollectionChanged += (s, e) =>
            {
                AssignPositions();
            };

            CenterOfRotationOffset.PropertyChanged += (s, e) =>
            {
                OnCORUpdated();
            };

            // Pitch and surge get separate negative and positive limits, while roll, yaw, heave
            // and sway use one symmetric entry each.
            AxisLimitingSettings = new AxisLimitingV2.AxisLimitingSettingsV2(this, [
                (Models.MotionAxis.PitchDegrees, AxisLimitingV2.LimitDirection.Negative),
                (Models.MotionAxis.PitchDegrees, AxisLimitingV2.LimitDirection.Positive),
                (Models.MotionAxis.RollDegrees, AxisLimitingV2.LimitDirection.Both),
                (Models.MotionAxis.YawDegrees, AxisLimitingV2.LimitDirection.Both),
                (Models.MotionAxis.HeaveMm, AxisLimitingV2.LimitDirection.Both),
                (Models.MotionAxis.SwayMm, AxisLimitingV2.LimitDirection.Both),
                (Models.MotionAxis.SurgeMm, AxisLimitingV2.LimitDirection.Negative),
                (Models.MotionAxis.SurgeMm, AxisLimitingV2.LimitDirection.Positive),
            ]);
        }

        public AxisLimitingV2.AxisLimitingSettingsV2 AxisLimitingSettings { get; }

        #region CORUpdated event handling
        public event EventHandler? CORUpdated;
        public event EventHandler? SeatOffsetUpdated;
        /// <summary>
        /// Any centre-of-rotation change invalidates the travel bounds, so they are cleared after
        /// listeners are notified.
        /// </summary>
        private void OnCORUpdated()
        {
            CORUpdated?.Invoke(this, EventArgs.Empty);

            ResetBounds();
        }

        private void OnSeatOffsetUpdated()
        {
            SeatOffsetUpdated?.Invoke(this, EventArgs.Empty);
        }
        #endregion CORUpdated event handling

        /// <summary>
        /// Places a motor's lower point on an edge of the triangle: motors come in pairs sharing an
        /// edge, and the odd member of each pair is pushed a further MotorToMotorLinksSpacing along
        /// it, e.g. index 0 at 650 and index 1 at 650+320=970 from vertex 0 toward vertex 2.
        /// Indexes outside 0..5 leave the motor untouched.
        /// </summary>
        protected void AssignPosition(TActuator motor, Point3D[] vertices)
        {
            // the winding on the triangle that has a rect outside matters
            var topPointsByMotorIndex = new (int a, int b)[]
            {
                (0, 2),
                (0, 2),
                (2, 1),
                (2, 1),
                (1, 0),
                (1, 0),
            };

            var index = motor.Index;

            if (index < 0 || index >= topPointsByMotorIndex.Length)
                    return;

            var indexes = topPointsByMotorIndex[index];
            var a = indexes.a;
            var b = indexes.b;

            var spacingToUse = MotorsSpacing + (index % 2) * MotorToMotorLinksSpacing;

            var vertex = RenderingHelpers.MoveAlongVector(vertices[a], vertices[b], spacingToUse);

            motor.MotorPosition = vertex;
        }

        /// <summary>
        /// Places the upper joint's floor projection: index/2 selects the edge, and even indexes
        /// add TopMotorToMotorLinksSpacing, so index 0 lands at 770+35=805 and index 1 at 770 along
        /// edge 1→0. Indexes outside 0..5 are ignored.
        /// </summary>
        protected void AssignTopLinksPosition(TActuator motor, Point3D[] vertices)
        {
            // the winding on the triangle that has a rect outside matters
            var topPointsByMotorIndex = new (int a, int b)[]
            {
                (1, 0),
                (2, 1),
                (0, 2),
            };
            Point3D vertex = default;

            var index = motor.Index;

            if (index < 0 || index >= topPointsByMotorIndex.Length * 2)
                return;

            var spacingToUse = TopLinksSpacing + ((index + 1) % 2) * TopMotorToMotorLinksSpacing;

            var indexes = topPointsByMotorIndex[index / 2];
            var a = indexes.a;
            var b = indexes.b;

            vertex = RenderingHelpers.MoveAlongVector(vertices[a], vertices[b], spacingToUse);
            motor.TopLinkConfig.FloorProjection = vertex;
        }

        /// <summary>
        /// Each spacing setter reruns the layout before raising PropertyChanged, so listeners see
        /// already updated positions, at least when UseAsync is off.
        /// </summary>
        private double _motorsSpacing = 650;
        public double MotorsSpacing
        {
            get => _motorsSpacing;
            set
            {
                if (_motorsSpacing == value)
                    return;
                _motorsSpacing = value;
                AssignPositions();
                RaisePropertyChanged(this, nameof(MotorsSpacing));
            }
        }

        private double _motorToMotorLinksSpacing = 320;
        public double MotorToMotorLinksSpacing
        {
            get => _motorToMotorLinksSpacing;
            set
            {
                if (_motorToMotorLinksSpacing == value)
                    return;
                _motorToMotorLinksSpacing = value;
                AssignPositions();
                RaisePropertyChanged(this, nameof(MotorToMotorLinksSpacing));
            }
        }
        private double _topMotorToMotorLinksSpacing = 35;
        public double TopMotorToMotorLinksSpacing
        {
            get => _topMotorToMotorLinksSpacing;
            set
            {
                if (_topMotorToMotorLinksSpacing == value)
                    return;
                _topMotorToMotorLinksSpacing = value;
                AssignPositions();
                RaisePropertyChanged(this, nameof(TopMotorToMotorLinksSpacing));
            }
        }
        private double _topLinksSpacing = 770;
        public double TopLinksSpacing
        {
            get => _topLinksSpacing;
            set
            {
                if (_topLinksSpacing == value)
                    return;
                _topLinksSpacing = value;
                AssignPositions();
                RaisePropertyChanged(this, nameof(TopLinksSpacing));
            }
        }

        #region OnLoad/Serialize
        /// <summary>
        /// After JSON load, pads Motors back to six, reindexes them and rehooks rotation events,
        /// then lays them out once.
        /// </summary>
        protected override void Deserialized(StreamingContext context)
        {
            CreateOrAllocateMotors();
        }

        /// <summary>
        /// IsLoading is held true while MotorsEx resizes Motors so the resulting CollectionChanged
        /// events skip AssignPositions; a single layout runs afterwards.
        /// </summary>
        private void CreateOrAllocateMotors()
        {
            IsLoading = true;
            // Read only for the getter's side effects.
            var _ = MotorsEx;
            IsLoading = false;
            AssignPositions();
        }

        protected override void Deserializing(StreamingContext context)
        {
            // Newtonsoft adds items to an existing get-only collection, so the six
            // constructor-made motors are removed first to avoid ending up with twelve.
            Motors.Clear();
        }
        #endregion OnLoad/Serialize

        #region Update on demand

        /// <summary>
        /// Starts true so nothing is laid out until CreateOrAllocateMotors finishes in the
        /// constructor.
        /// </summary>
        private bool _isLoading = true;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                _isLoading = value;
                RaisePropertyChanged(this, nameof(IsLoading));
            }
        }

        /// <summary>
        /// Skipped entirely while loading or deserializing; in async mode the work is debounced and
        /// marshalled to the WPF dispatcher, otherwise it runs on the calling thread.
        /// </summary>
        protected void AssignPositions()
        {
            if (IsDeserializing || IsLoading)
                return;

            if (UseAsync)
            {
                // this could all be UI dependent! dispatcher stuff... we might be calling this from the real time thread
                _assignPositionDebouncer.Schedule(AssignPositionDebounceDelay, () =>
                {
                    // Dispatcher.Invoke blocks the debouncer callback until the UI thread has
                    // finished the layout.
                    Application.Current.Dispatcher.Invoke(AssignPositionsCore);
                });
            }
            else
            {
                AssignPositionsCore();
            }
        }


        private bool _useAsync = false;
        [JsonIgnore]
        public bool UseAsync
        {
            get => _useAsync;
            set
            {
                if (_useAsync == value)
                    return;
                _useAsync = value;
                RaisePropertyChanged(this, nameof(UseAsync));
            }
        }

        /// <summary>
        /// Full layout pass under a lock on SimulationRunner: numbers the motors in collection
        /// order, places their lower and upper points, derives neutral heights, snapshots neutral
        /// scores and clears cached simulation state and bounds.
        /// </summary>
        public void AssignPositionsCore()
        {
            lock (SimulationRunner)
            {
                // Update each motor's computed configuration.
                var topVertices = RenderingHelpers.ComputeTriangleVertices(MotorsSpacing * 2 + MotorToMotorLinksSpacing);
                var baseVertices = RenderingHelpers.ComputeTriangleVerticesBottomUp(TopLinksSpacing * 2 + TopMotorToMotorLinksSpacing);

                var motorIndex = 0;
                foreach (var motor in Motors)
                {
                    motor.IsAutomaticPlacement = true;
                    // Indexes follow collection order, so reordering Motors moves motors to other
                    // edges.
                    motor.Index = motorIndex;

                    AssignActuatorsCommonValues(motor);
                    AssignPosition(motor, topVertices);
                    AssignTopLinksPosition(motor, baseVertices);

                    motorIndex++;
                }

                if (Motors.Any())
                {
                    var firstMotor = Motors[0];
                    var point = GetDefaultMotorZOffset(firstMotor);

                    // A null point still leaves motor 0 at the default point so the pass can
                    // continue, but ConfigurationError is raised.
                    firstMotor.TopLinkConfig.NeutralPlatformPosition = point ?? default;
                    firstMotor.TopLinkConfig.CurrentPosition = point ?? default;
                    ConfigurationError = point == null;
                    if (ConfigurationError)
                    {
                        ConfigurationErrorMessage = "Could not compute a valid initial pose.";
                        ConfigurationError = true;
                    }

                    // Motor 0's neutral height above its floor projection sets the platform
                    // height; e.g. neutral Z 400 over projection Z 0 gives 400, and every other
                    // motor's neutral point is its own projection raised by 400.
                    var offset = firstMotor.TopLinkConfig.NeutralPlatformPosition.Z - firstMotor.TopLinkConfig.FloorProjection.Z;
                    PlatformDefaultZOffset = offset;

                    foreach (var motor in Motors.Skip(1))
                    {
                        var neutral = motor.TopLinkConfig.FloorProjection;

                        neutral.Z += offset;

                        motor.TopLinkConfig.NeutralPlatformPosition = neutral;
                        motor.TopLinkConfig.CurrentPosition = neutral;
                    }

                    // EvaluateSingularities reads motors 0, 2 and 4, so it runs only with six
                    // motors here.
                    if (Motors.Count == 6)
                        EvaluateSingularities();

                    if (Motors.Count == 6)
                        EvaluateHitBoxes(DMatrix4x4.Identity);

                    // Current angles and distances, taken at the identity pose, become the neutral
                    // references that GetSingularityScore and GetHitBoxScore compare against.
                    for (int i = 0; i < Motors.Count; i++)
                    {
                        var motor = Motors[i] as ActuatorBase;
                        motor.InitialSingularityAngle = motor.SingularityAngle;
                        motor.InitialDistanceToHitBox = motor.DistanceToHitBox;
                        // The lifted comparison gives false when there is no distance, so a motor
                        // with no hit box never counts as hitting.
                        var hitsHitBoxInNeutral = motor.InitialDistanceToHitBox?.SignedDistance < 0;

                        // Only checked when motor 0's pose was found; any motor overlapping a hit
                        // box in neutral then raises ConfigurationError.
                        if (!ConfigurationError)
                        {
                            ConfigurationErrorMessage = "Safety perimeter is hitting one or more actuators in neutral pose.";
                            ConfigurationError |= hitsHitBoxInNeutral;
                        }
                    }
                }

                // Cached runner state and travel bounds depend on the layout just rebuilt, so both
                // are discarded.
                SimulationRunner.ClearCopy();
                ResetBounds();
            }

            // Raised after the lock is released.
            MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Puts every enabled hit box into world space with the given transform and the platform
        /// height, then stores each motor's closest result.
        /// </summary>
        private void EvaluateHitBoxes(DMatrix4x4 transform)
        {
            var hitBoxes = new List<OBB>();
            for (int j = 0; j < HitBoxes.Count; j++)
            {
                var hitBox = HitBoxes[j];
                if (hitBox.IsEnabled)
                {
                    var item = hitBox.GetWorldSpaceOBB(transform, PlatformDefaultZOffset);
                    hitBoxes.Add(item);
                }
            }

            for (int k = 0; k < Motors.Count; k++)
            {
                var motor = Motors[k] as ActuatorBase;

                CylinderToOBBResult result = null;
                for (int i = 0; i < hitBoxes.Count; i++)
                {
                    var hitBox = hitBoxes[i];
                    var distance = motor.GetDistanceToHitBox(hitBox);

                    if (distance != null)
                    {
                        // Keeps the smallest signed distance, so a box the motor penetrates, with
                        // a negative value, wins over one it merely approaches.
                        if (result == null || distance.SignedDistance < result.SignedDistance)
                            result = distance;
                    }
                }
                motor.DistanceToHitBox = result;
                // With no enabled box or no result, DistanceToHitBox is null and the signed copy
                // is 0.
                motor.DistanceToHitBoxSigned = result?.SignedDistance ?? 0;
            }
        }

        /// <summary>
        /// Uses the plane through the top joints of motors 0, 2 and 4, so at least five motors must
        /// exist.
        /// </summary>
        private void EvaluateSingularities()
        {
            var p0 = Motors[0].TopLinkConfig.CurrentPosition.ToDVector3();
            var p2 = Motors[2].TopLinkConfig.CurrentPosition.ToDVector3();
            var p4 = Motors[4].TopLinkConfig.CurrentPosition.ToDVector3();
            var platformNormal = DVector3.Cross(p2 - p0, p4 - p0);

            for (int i = 0; i < Motors.Count; i++)
            {
                var motor = Motors[i] as ActuatorBase;
                var direction = motor.GetSingularityStartPosition().ToDVector3() - motor.TopLinkConfig.CurrentPosition.ToDVector3();
                var dot = DVector3.Dot(platformNormal, direction);
                var directionLength = direction.Length();
                var normalLength = platformNormal.Length();
                // Angle between each motor's direction and the platform plane in degrees, from -90
                // to 90: a direction lying in the plane gives 0, one along the normal gives 90,
                // and the sign shows which side.
                var angle = Math.Asin(dot / (directionLength * normalLength)) * (180.0 / Math.PI);
                motor.SingularityAngle = angle;
            }
        }
        #endregion Update on demand

        #region SixDofInputBounds
        /// <summary>
        /// Nulling both fields makes the next read of either bound property rerun EnsureBounds; the
        /// change notifications prompt that read.
        /// </summary>
        private void ResetBounds()
        {
            SimulationRunner.ClearCopy();
            sixDofInputLowBound = null;
            sixDofInputHighBound = null;
            RaisePropertyChanged(this, nameof(SixDofInputLowBound));
            RaisePropertyChanged(this, nameof(SixDofInputHighBound));
        }

        private bool _sixDofInputOOB = false;
        [JsonIgnore]
        public bool SimulationError
        {
            get => _sixDofInputOOB;
            private set
            {
                if (_sixDofInputOOB == value)
                    return;
                _sixDofInputOOB = value;
                RaisePropertyChanged(this, nameof(SimulationError));
            }
        }
        #endregion

        [JsonIgnore]
        public virtual double FloorOffset => -50;

        private double _platformDefaultZOffset;
        [JsonIgnore]
        public double PlatformDefaultZOffset
        {
            get => _platformDefaultZOffset;
            private set
            {
                if (_platformDefaultZOffset == value)
                    return;
                _platformDefaultZOffset = value;
                RaisePropertyChanged(this, nameof(PlatformDefaultZOffset));
            }
        }


        private double _seatZOffset = -150;
        /// <summary>
        /// Both seat setters notify SeatOffsetUpdated before PropertyChanged and do nothing when
        /// the value is unchanged.
        /// </summary>
        public double SeatZOffset { get => _seatZOffset; set { if (_seatZOffset !=value) { _seatZOffset = value; OnSeatOffsetUpdated(); RaisePropertyChanged(this, nameof(SeatZOffset)); } }}

        private double _seatYOffset = 0;
        public double SeatYOffset { get => _seatYOffset; set { if (_seatYOffset !=value) { _seatYOffset = value; OnSeatOffsetUpdated(); RaisePropertyChanged(this, nameof(SeatYOffset)); } }}

        #region Geometry
        /// <summary>
        /// Reading this has side effects: Motors is sized to six with CreateDefaultActuator, every
        /// motor is renumbered, and the rotation handler is removed then added so repeated reads
        /// never subscribe twice.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TActuator> MotorsEx
        {
            get
            {
                Motors.SetSize(6, i => CreateDefaultActuator(i));

                var index = 0;
                foreach (var actuator in Motors)
                {
                    actuator.Index = index++;
                    actuator.MotorRotationChanged -= Motor_MotorRotationChanged;
                    actuator.MotorRotationChanged += Motor_MotorRotationChanged;
                }

                return Motors;
            }
        }

        /// <summary>
        /// A motor rotation change reruns the whole layout.
        /// </summary>
        private void Motor_MotorRotationChanged(object sender, EventArgs e)
        {
            AssignPositions();
        }

        /// <summary>
        /// Throws for an index outside the collection, as the ObservableCollection indexer does.
        /// </summary>
        public IActuator GetActuator(int idx)
        {
            return Motors[idx];
        }

        public int GetActuatorCount()
        {
            return Motors.Count;
        }

        #endregion Geometry

        private SixDofInput sixDofInputHighBound;
        private SixDofInput sixDofInputLowBound;

        [JsonIgnore]
        public SimulationRunner SimulationRunner { get; } = new SimulationRunner();
        private double _actuatorsSpikeFilterDegreesPerSecond = 50;
        public double ActuatorsSpikeFilterDegreesPerSecond { get => _actuatorsSpikeFilterDegreesPerSecond; set
            { 
                if (_actuatorsSpikeFilterDegreesPerSecond == value)
                    return ;
                _actuatorsSpikeFilterDegreesPerSecond = value; 
                RaisePropertyChanged(this, nameof(ActuatorsSpikeFilterDegreesPerSecond)); 
            }
        }
        private double _actuatorsLinearSpeedLimitMmPerSecond = 500;
        public double ActuatorsLinearSpeedLimitMmPerSecond 
        {
            get => _actuatorsLinearSpeedLimitMmPerSecond; set
            { 
                if (_actuatorsLinearSpeedLimitMmPerSecond == value)
                    return ;
                _actuatorsLinearSpeedLimitMmPerSecond = value; 
                RaisePropertyChanged(this, nameof(ActuatorsLinearSpeedLimitMmPerSecond)); 
            } 
        }

        private double _actuatorSafetyRangePercent = 20;
        public double ActuatorSafetyRangePercent
        {
            get => _actuatorSafetyRangePercent; set
            {
                if (_actuatorSafetyRangePercent == value)
                    return;
                _actuatorSafetyRangePercent = value;
                RaisePropertyChanged(this, nameof(ActuatorSafetyRangePercent));
            }
        }

        private double _actuatorSafetyRangePredictionPercent = 5;
        public double ActuatorSafetyRangePredictionPercent
        {
            get => _actuatorSafetyRangePredictionPercent;
            set
            {
                if (_actuatorSafetyRangePredictionPercent == value)
                    return;
                _actuatorSafetyRangePredictionPercent = value;
                RaisePropertyChanged(this, nameof(ActuatorSafetyRangePredictionPercent));
            }
        }

        [JsonIgnore]
        public double LastScale => SimulationRunner.LastScale;

        private bool _runScaler = true;
        [JsonIgnore]
        public bool RunScaler { get => _runScaler; set {
                if (_runScaler == value)
                    return;

                _runScaler = value;
                RaisePropertyChanged(this, nameof(RunScaler));
            } }

        public event EventHandler MotorPositionUpdated;
        private bool _configurationError;
        private string _configurationErrorMessage;
        [JsonIgnore]
        public bool ConfigurationError 
        { 
            get => _configurationError;
            protected set
            {
                if (_configurationError == value)
                    return;

                _configurationError = value;
                RaisePropertyChanged(this, nameof(ConfigurationError));
            }
        }
        [JsonIgnore]
        public string ConfigurationErrorMessage 
        { 
            get => _configurationErrorMessage;
            protected set
            {
                // Ordinal comparison, so a message differing only by case still notifies.
                if (String.Equals(_configurationErrorMessage, value, StringComparison.Ordinal))
                    return;
                _configurationErrorMessage = value;
                RaisePropertyChanged(this, nameof(ConfigurationErrorMessage));
            }
        }

        [JsonIgnore]
        public SixDofInput SixDofInput { get; } = new SixDofInput();

        /// <summary>
        /// Reading either bound may block while EnsureBounds runs its searches.
        /// </summary>
        [JsonIgnore]
        public SixDofInput SixDofInputLowBound
        {
            get
            {
                EnsureBounds();
                return sixDofInputLowBound;
            }
            private set
            {
                sixDofInputLowBound = value;
                RaisePropertyChanged(this, nameof(SixDofInputLowBound));
            }
        }

        [JsonIgnore]
        public SixDofInput SixDofInputHighBound
        {
            get
            {
                EnsureBounds();
                return sixDofInputHighBound;
            }
            private set
            {
                sixDofInputHighBound = value;
                RaisePropertyChanged(this, nameof(SixDofInputHighBound));
            }
        }
        private SixDofInput _lastAcceptedInput;

        public SixDofInput LastAcceptedInput
        {
            get => _lastAcceptedInput;
            private set
            {
                if (object.Equals(_lastAcceptedInput, value))
                    return;
                _lastAcceptedInput = value;
                RaisePropertyChanged(this, nameof(LastAcceptedInput));
            }
        }

        public CenterOfRotationOffsetBase CenterOfRotationOffset { get; } = new CenterOfRotationOffsetBase();

        #region evaluate Bounds
        /// <summary>
        /// Computes both bounds only when either is missing: each axis is searched in its own task
        /// on a copy of this geometry, and the results are published only after every task
        /// finishes.
        /// </summary>
        public void EnsureBounds()
        {
            if (sixDofInputLowBound != null && sixDofInputHighBound != null)
                return;

            var lowBound = new SixDofInput();
            var highBound = new SixDofInput();

            var sw = Stopwatch.StartNew();
            var concurrent = 0;

            // Create tasks manually so we can wait in batches
            var tasks = new List<Task>();

            // Helper to add a task and wait for it if concurrency limit reached
            void AddTask(Action action)
            {
                // Each axis search starts at once; the final WaitAll joins all six.
                tasks.Add(Task.Run(action));
                if (concurrent != 0)
                {
                    Task.WaitAll(tasks.ToArray());
                }
            }

            // Each setter writes a different axis field, so the six tasks share lowBound and
            // highBound without touching the same member.
            AddTask(() => Evaluate(lowBound, highBound, (i, v) => i.Yaw = v));
            AddTask(() => Evaluate(lowBound, highBound, (i, v) => i.Heave = v));
            AddTask(() => Evaluate(lowBound, highBound, (i, v) => i.Sway = v));
            AddTask(() => Evaluate(lowBound, highBound, (i, v) => i.Pitch = v));
            AddTask(() => Evaluate(lowBound, highBound, (i, v) => i.Roll = v));
            AddTask(() => Evaluate(lowBound, highBound, (i, v) => i.Surge = v));

            // Final wait for remaining tasks
            Task.WaitAll(tasks.ToArray());
            sw.Stop();
            // Assigned only after all searches finish, so a reader never receives half-filled
            // bounds.
            this.sixDofInputLowBound = lowBound;
            this.sixDofInputHighBound = highBound;
        }

        /// <summary>
        /// Steps one axis away from zero in 0.25 increments, downward in one task and upward in
        /// another, until the runner's scale drops below 1 or 4000 steps (±1000) pass.
        /// </summary>
        private void Evaluate(SixDofInput sixDofInputLowBound, SixDofInput sixDofInputHighBound, Action<SixDofInput, double> setter)
        {
            Task task = Task.Run(() =>
            {
                var simulationRunner = new SimulationRunner();
                // Each direction uses its own JSON clone and runner, so the search never moves the
                // live motors or touches the shared SimulationRunner.
                var simulationCopy = this.JsonCloneSimpleSameType(GetType()) as ISimulationGeometry;

                var lastGoodValue = 0.0;
                for (int i = 0; i < 4000; i++)
                {
                    lastGoodValue -= 0.25;
                    var input = new SixDofInput();

                    setter(input, lastGoodValue);

                    // bypassScalerTime keeps the runner from smoothing the scale, so LastScale reports
                    // whether the raw pose fits.
                    simulationRunner.RunSimulation(simulationCopy, input, null, bypassScalerTime: true);

                    // The bound is written before the scale check, so it ends at the first value
                    // that failed; e.g. a failure on step 37 stores -9.25 (or 9.25 upward).
                    setter(sixDofInputLowBound, lastGoodValue);

                    if (simulationRunner.LastScale < 1)
                        break;
                }
            });

            Task task2 = Task.Run(() =>
            {
                var simulationRunner = new SimulationRunner();
                var simulationCopy = this.JsonCloneSimpleSameType(GetType()) as ISimulationGeometry;
                var lastGoodValue = 0.0;
                for (int i = 0; i < 4000; i++)
                {
                    lastGoodValue += 0.25;
                    var input = new SixDofInput();

                    setter(input, lastGoodValue);

                    simulationRunner.RunSimulation(simulationCopy, input, null, bypassScalerTime: true);

                    setter(sixDofInputHighBound, lastGoodValue);

                    if (simulationRunner.LastScale < 1)
                        break;
                }
            });

            // Both directions must finish before the caller's task completes.
            Task.WaitAll(task, task2);
        }
        #endregion
    }
}
