/*
 * Holds the geometry of a four-actuator motion platform and turns a requested pose into
 * per-actuator targets. Changing the spacing values or an actuator's rotation runs
 * AssignPositions. It lays out the base points and top floor projections, asks the subclass for
 * neutral platform positions, and clears cached bounds. RunSimulation(SixDofInput) composes yaw,
 * pitch, roll, heave, haptic and centre-of-rotation transforms, then applies a surge correction.
 * Simulate stores the result in LastRotationMatrix and solves each actuator's transformed top
 * point. EnsureBounds lazily probes each axis's reachable range on separate copies of the
 * settings, in parallel.
 */
using GameReaderCommon;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.AxisLimitingV2;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.Common.FourDofs
{
    /// <summary>
    /// Subclasses supply actuator creation, shared actuator values, neutral positions and the
    /// per-actuator solver. Several methods index Motors[0], Motors[2] and Motors[3] directly, so
    /// they rely on the four actuators requested through MotorsEx.
    /// </summary>
    public abstract class FourDofsettingsBase<TActuator>
        : GeometrySettingsBase,
          ISimulationGeometry,
          ILinearSpeedLimit,
          ISpeedLimitSettings,
          IGeometrySettings,
          INotifyPropertyChanged,
          IAngularSpeedLimit,
          IFourDofsettings,
          IActuatorSafetyRange
        where TActuator : IActuator
    {
        /// <summary>
        /// Only used when UseAsync is true, to merge a burst of geometry changes into one layout
        /// pass.
        /// </summary>
        private readonly ThrottleDebounceDispatcher _assignPositionDebouncer =
            new ThrottleDebounceDispatcher();
        /// <summary>
        /// With this 50 ms delay, a slider drag that changes a spacing many times in quick
        /// succession is handled as a single scheduled layout.
        /// </summary>
        private static readonly TimeSpan AssignPositionDebounceDelay = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// Also serves as the lock object in AssignPositionsCore, so layout updates and its cached
        /// copy are cleared under the same monitor.
        /// </summary>
        [JsonIgnore]
        public SimulationRunner SimulationRunner { get; } = new SimulationRunner();

        /// <summary>
        /// Written by every Simulate call, including promoted results. TransformAbsolutePoint3D and
        /// TryPromoteResultsFrom on another instance read it back.
        /// </summary>
        [JsonIgnore]
        public DMatrix4x4 LastRotationMatrix { get; private set; } = DMatrix4x4.Identity;

        /// <summary>
        /// The pose consumed by the parameterless-input RunSimulation overload. It is shared state,
        /// so callers fill it before running.
        /// </summary>
        [JsonIgnore]
        public SixDofInput SixDofInput { get; } = new SixDofInput();

        /// <summary>
        /// The constructor subscribes to its PropertyChanged, so any offset change raises
        /// CORUpdated and drops the cached axis bounds.
        /// </summary>
        public CenterOfRotationOffsetBase CenterOfRotationOffset { get; } =
            new CenterOfRotationOffsetBase();

        public SixDofsMotionCompensationSettings MotionCompensationSettings { get; } =
            new SixDofsMotionCompensationSettings();
        /// <summary>
        /// Assigned once in the constructor with the axes and directions that may be limited: pitch
        /// per direction, plus roll, yaw and heave both ways.
        /// </summary>
        public AxisLimitingSettingsV2 AxisLimitingSettings { get; }

        public ObservableCollection<TActuator> Motors { get; } = new ObservableCollection<TActuator>();

        /// <summary>
        /// All spacing and distance fields below feed AssignPositionsCore. The defaults of 905 and
        /// 1165 give a rectangle of base points.
        /// </summary>
        private double _frontActuatorsTopSpacing = 905;

        /// <summary>
        /// Each geometry setter ignores equal values, then runs AssignPositions before raising
        /// PropertyChanged. With UseAsync the layout lands up to 50 ms after the notification.
        /// </summary>
        public double FrontActuatorsTopSpacing
        {
            get => _frontActuatorsTopSpacing;
            set
            {
                if (_frontActuatorsTopSpacing == value) return;

                _frontActuatorsTopSpacing = value;
                AssignPositions();
                RaisePropertyChanged(nameof(FrontActuatorsTopSpacing));
            }
        }

        private double _rearActuatorsBottomSpacing = 905;

        public double RearActuatorsBottomSpacing
        {
            get => _rearActuatorsBottomSpacing;
            set
            {
                if (_rearActuatorsBottomSpacing == value) return;

                _rearActuatorsBottomSpacing = value;
                AssignPositions();
                RaisePropertyChanged(nameof(RearActuatorsBottomSpacing));
            }
        }

        private double _frontActuatorsBottomSpacing = 905;

        public double FrontActuatorsBottomSpacing
        {
            get => _frontActuatorsBottomSpacing;
            set
            {
                if (_frontActuatorsBottomSpacing == value) return;

                _frontActuatorsBottomSpacing = value;
                AssignPositions();
                RaisePropertyChanged(nameof(FrontActuatorsBottomSpacing));
            }
        }

        /// <summary>
        /// The front base points sit at +half of this value on Y and the rear base points at -half.
        /// With the default of 1165, that is ±582.5.
        /// </summary>
        private double _frontToRearBottomActuatorsDistance = 1165;

        public double FrontToRearBottomActuatorsDistance
        {
            get => _frontToRearBottomActuatorsDistance;
            set
            {
                if (_frontToRearBottomActuatorsDistance == value) return;

                _frontToRearBottomActuatorsDistance = value;
                AssignPositions();
                RaisePropertyChanged(nameof(FrontToRearBottomActuatorsDistance));
            }
        }

        /// <summary>
        /// Together with the bottom distance this sets the top projections' Y. Front top Y becomes
        /// top minus half of bottom, and rear top Y always ends up equal to rear bottom Y.
        /// </summary>
        private double _frontToRearTopActuatorsDistance = 1165;

        public double FrontToRearTopActuatorsDistance
        {
            get => _frontToRearTopActuatorsDistance;
            set
            {
                if (_frontToRearTopActuatorsDistance == value) return;

                _frontToRearTopActuatorsDistance = value;
                AssignPositions();
                RaisePropertyChanged(nameof(FrontToRearTopActuatorsDistance));
            }
        }

        /// <summary>
        /// Defaults to 0, so until it is set both rear top floor projections sit at X = 0 while the
        /// rear base points stay spread by RearActuatorsBottomSpacing.
        /// </summary>
        private double _rearTopActuatorsDistance;

        public double RearTopActuatorsDistance
        {
            get => _rearTopActuatorsDistance;
            set
            {
                if (_rearTopActuatorsDistance == value) return;

                _rearTopActuatorsDistance = value;
                AssignPositions();
                RaisePropertyChanged(nameof(RearTopActuatorsDistance));
            }
        }

        /// <summary>
        /// Unlike the geometry values, changing this only notifies. It does not re-run the actuator
        /// layout.
        /// </summary>
        private double _actuatorsSpikeFilterDegreesPerSecond = 50;

        public double ActuatorsSpikeFilterDegreesPerSecond
        {
            get => _actuatorsSpikeFilterDegreesPerSecond;
            set
            {
                if (_actuatorsSpikeFilterDegreesPerSecond == value) return;
                _actuatorsSpikeFilterDegreesPerSecond = value;
                RaisePropertyChanged(nameof(ActuatorsSpikeFilterDegreesPerSecond));
            }
        }

        private double _actuatorsLinearSpeedLimitMmPerSecond = 500;

        public double ActuatorsLinearSpeedLimitMmPerSecond
        {
            get => _actuatorsLinearSpeedLimitMmPerSecond;
            set
            {
                if (_actuatorsLinearSpeedLimitMmPerSecond == value) return;
                _actuatorsLinearSpeedLimitMmPerSecond = value;
                RaisePropertyChanged(nameof(ActuatorsLinearSpeedLimitMmPerSecond));
            }
        }

        private double _actuatorSafetyRangePercent = 20;

        /// <summary>
        /// Percentage of motor usage used beyond which security kicks. 20% at simrig will not cause the actuator to move beyond 80%-20% = 60% of its total range.
        /// Security will kick in when entering in the 20% of the range, 5% at 20% or more will kick in when reaching the last 5% of the range objectively
        /// </summary>
        public double ActuatorSafetyRangePercent
        {
            get => _actuatorSafetyRangePercent;
            set
            {
                if (_actuatorSafetyRangePercent == value) return;
                _actuatorSafetyRangePercent = value;
                RaisePropertyChanged(nameof(ActuatorSafetyRangePercent));
            }
        }

        private double _actuatorSafetyRangePredictionPercent = 5;

        /// <summary>
        /// Percentage used to look ahead in motors movement to scale down output in advance to avoid reaching the safety range
        /// </summary>
        public double ActuatorSafetyRangePredictionPercent
        {
            get => _actuatorSafetyRangePredictionPercent;
            set
            {
                if (_actuatorSafetyRangePredictionPercent == value) return;
                _actuatorSafetyRangePredictionPercent = value;
                RaisePropertyChanged(nameof(ActuatorSafetyRangePredictionPercent));
            }
        }

        /// <summary>
        /// Forwarded from the runner. EnsureBounds treats a runner scale below 1 as the point where
        /// an axis has reached its limit.
        /// </summary>
        [JsonIgnore]
        public double LastScale => SimulationRunner.LastScale;

        /// <summary>
        /// Not persisted because of JsonIgnore, so every loaded instance starts with true.
        /// </summary>
        private bool _runScaler = true;

        [JsonIgnore]
        public bool RunScaler
        {
            get => _runScaler;
            set
            {
                if (_runScaler == value) return;
                _runScaler = value;
                RaisePropertyChanged(nameof(RunScaler));
            }
        }

        /// <summary>
        /// Written by RunSimulation(SixDofInput) on each call. It holds the Y shift applied to keep
        /// the rear contact midpoint in place.
        /// </summary>
        private double _lastSurgeCorrection;

        public double LastSurgeCorrection
        {
            get => _lastSurgeCorrection;
            set
            {
                if (_lastSurgeCorrection == value) return;
                _lastSurgeCorrection = value;
                RaisePropertyChanged(nameof(LastSurgeCorrection));
            }
        }

        /// <summary>
        /// Recorded by RunSimulation(SixDofInput) but not added to the matrix. It only reports the
        /// X drift of the rear contact midpoint.
        /// </summary>
        private double _lastSwayCorrection;

        public double LastSwayCorrection
        {
            get => _lastSwayCorrection;
            set
            {
                if (_lastSwayCorrection == value) return;
                _lastSwayCorrection = value;
                RaisePropertyChanged(nameof(LastSwayCorrection));
            }
        }

        /// <summary>
        /// Left empty because the defaults come from the field initializers above.
        /// </summary>
        public override void InitDefaults()
        {
        }

        /// <summary>
        /// Runs the shared SimulationRunner against this geometry with the shared SixDofInput.
        /// EnsureBounds passes true as the last argument, whereas this call passes false.
        /// </summary>
        public void RunSimulation(ITimeData timeData = null)
        {
            SimulationRunner.RunSimulation(this, SixDofInput, timeData, false);
        }

        /// <summary>
        /// Returns the largest absolute usage over all actuators, so usages of -70 and 40 give 70.
        /// It returns 0 when there are no motors.
        /// </summary>
        public double GetMotorsUsage()
        {
            double maxUsage = 0;
            for (var i = 0; i < Motors.Count; i++)
            {
                var usage = System.Math.Abs(Motors[i].GetUsagePercent());
                if(usage> maxUsage)
                    maxUsage = usage;
            }
            return maxUsage;
        }

        /// <summary>
        /// Always 0, so the hit-box check in Simulate never flags a pose.
        /// </summary>
        public double GetHitBoxScore()
        {
            return 0;
        }

        /// <summary>
        /// Always 0, so the singularity check in Simulate never flags a pose.
        /// </summary>
        public double GetSingularityScore()
        {
             return 0;
        }

        /// <summary>
        /// Builds the platform transform for one pose and solves every actuator. It returns true
        /// when any actuator ends up invalid.
        /// </summary>
        public bool RunSimulation(SixDofInput input)
        {
            // Half of actuator 0's neutral Y. Wrapping yaw in these two translations turns it
            // about a point shifted along Y instead of the origin. A neutral Y of 600, for
            // example, shifts the pivot by 300.
            var axialOffsetMilli = Motors[0].TopLinkConfig.NeutralPlatformPosition.Y / 2;

            DMatrix4x4
                rotationZYaw = DMatrix4x4.CreateRotationZ(GeometryUtilities.DegreeToRadian(input.Yaw));
            DMatrix4x4 preTranslation = DMatrix4x4.CreateTranslation(0, axialOffsetMilli, 0);
            DMatrix4x4 postTranslation = DMatrix4x4.CreateTranslation(0, -axialOffsetMilli, 0);

            rotationZYaw = postTranslation * rotationZYaw * preTranslation;

            // Pitch is negated before conversion while roll and yaw keep their sign, so a positive
            // input pitch rotates the opposite way about X from the raw angle.
            DMatrix4x4
                rotationXPitch =
                    DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(-input.Pitch));
            DMatrix4x4 rotationYRoll =
                DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(input.Roll));

            // Pitch, roll and the shifted yaw are combined in this fixed order. Because matrix
            // products do not commute, reordering changes the resulting pose for combined inputs.
            DMatrix4x4 rotationMatrix = rotationXPitch * rotationYRoll * rotationZYaw;
            // The rotation is bracketed by these two translations so that it happens about the
            // effective centre of rotation. All three offsets are read from
            // CenterOfRotationOffset.
            DMatrix4x4 postCorff = DMatrix4x4.CreateTranslation(
                CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(),
                CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());

            DMatrix4x4 preCorff = DMatrix4x4.CreateTranslation(
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(),
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(),
                -CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());

            DMatrix4x4 finalHeave = DMatrix4x4.CreateTranslation(0, 0, input.Heave);


            // Haptic heave is passed through TransformNormal, which rotates it without translating
            // it, so it acts along the tilted platform's Z. Only haptic pitch and roll are applied
            // here.
            HapticsPose haptic = input.GetHapticsPose();
            DMatrix4x4 preHapticHeave =
                DMatrix4x4.CreateTranslation(DVector3.TransformNormal(new DVector3(0, 0, haptic.Heave),rotationMatrix));
            DMatrix4x4 rotationMatrixXPitch =
                DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(-haptic.Pitch));
            DMatrix4x4 rotationMatrixYRoll =
                DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(haptic.Roll));
            DMatrix4x4 finalHapticRotation = rotationMatrixXPitch * rotationMatrixYRoll;

            // Order of application follows this product. Moving heave or the centre-of-rotation
            // translations elsewhere would change where the platform pivots.
            DMatrix4x4 finalMatrix = preCorff * finalHeave * rotationMatrix * preHapticHeave * finalHapticRotation *
                                     postCorff;

            // Get platform contact point for surge compensation (when motor heights are set)
            Point3D contact3DPoint = Motors[3].TopLinkConfig.NeutralPlatformPosition;
            // The contact point is the midpoint of actuators 2 and 3, the pair that
            // AssignPositionsCore places at -Y. Its Z is forced to 0 before transforming.
            Point3D contact2DPoint = Motors[2].TopLinkConfig.NeutralPlatformPosition;


            var rawContactPoint =
                (
                    contact3DPoint.ToDVector3()
                    + contact2DPoint.ToDVector3()
                ) / 2;
            var resultedContactPoint = finalMatrix.TransformPoint(new DVector3(rawContactPoint.X,
                rawContactPoint.Y, 0));

            // Moves the platform back along Y by however far the rear midpoint drifted. If a raw Y
            // of -582.5 maps to -570, the correction is -12.5, and that value goes into
            // LastSurgeCorrection.
            DMatrix4x4 surgeCorrectionMatrix =
                DMatrix4x4.CreateTranslation(0, -(resultedContactPoint.Y - rawContactPoint.Y), 0);
            LastSurgeCorrection = -(resultedContactPoint.Y - rawContactPoint.Y);
            // Applied after every other transform, so it shifts the whole composed pose.
            finalMatrix *= surgeCorrectionMatrix;



            // Re-transforms the midpoint with the surge correction included. The X drift is only
            // stored, as LastSwayCorrection.
            var afterAll = finalMatrix.TransformPoint(new DVector3(rawContactPoint.X,
                rawContactPoint.Y, 0));
            LastSwayCorrection = -(afterAll.X - rawContactPoint.X);

            return Simulate(finalMatrix);
        }

        /// <summary>
        /// Applies the last pose to an arbitrary point with the same Z shift Simulate uses, so the
        /// matrix acts relative to actuator 3's neutral height. Point3D is a struct, so the
        /// caller's value is not modified.
        /// </summary>
        public Point3D TransformAbsolutePoint3D(Point3D p1)
        {
            p1.Z -= (float)Motors[3].TopLinkConfig.NeutralPlatformPosition.Z;
            var result = LastRotationMatrix.TransformPoint(p1.ToDVector3());
            return new Point3D(result.X, result.Y, result.Z + (float)Motors[3].TopLinkConfig.NeutralPlatformPosition.Z);
        }

        /// <summary>
        /// Stores the matrix first, then solves every actuator even after one has been flagged,
        /// because the solve runs before the OR. It returns true if any actuator reports IsInvalid.
        /// </summary>
        private bool Simulate(DMatrix4x4 finalMatrix)
        {
            LastRotationMatrix = finalMatrix;
            var flagged = false;
            for (var i = 0; i < Motors.Count; i++)
            {
                var motor = Motors[i];

                var platformPosition = motor.TopLinkConfig.NeutralPlatformPosition.ToDVector3();
                // Every actuator is shifted by actuator 3's neutral Z, not its own. The rotation
                // therefore acts about that common height, and the shift is undone below.
                platformPosition.Z -= (float)Motors[3].TopLinkConfig.NeutralPlatformPosition.Z;
                platformPosition = DVector3.Transform(platformPosition, finalMatrix);
                if (i >= 2)
                {
                    //Rear motors keep their neutral front/rear position
                    platformPosition.Y = motor.TopLinkConfig.NeutralPlatformPosition.Y;
                }

                platformPosition.Z += (float)Motors[3]
                    .TopLinkConfig.NeutralPlatformPosition.Z; //Matrix in -z just like the base is

                SolveAndUpdateMotorForPosition(motor, platformPosition);
                flagged = flagged || motor.IsInvalid;
            }

            // Evaluated after all actuators have been updated. With both scores fixed at 0, only
            // actuator validity decides the result.
            flagged = flagged || GetHitBoxScore() >= 1;
            flagged = flagged || GetSingularityScore() >= 1;
            return flagged;
        }

        /// <summary>
        /// Reuses another geometry's last matrix without rebuilding it from a pose. It returns
        /// false on a type or count mismatch; otherwise it returns Simulate's flag, so false also
        /// means every actuator was valid.
        /// </summary>
        public bool TryPromoteResultsFrom(ISimulationGeometry other)
        {
            //Sanity checks
            if (other is not FourDofsettingsBase<TActuator> fourDofOther)
                return false;
            if (fourDofOther.Motors.Count != Motors.Count)
                return false;
            return Simulate(fourDofOther.LastRotationMatrix);
        }

        /// <summary>
        /// Raised at the end of AssignPositionsCore, after the lock is released. It also fires when
        /// a configuration error occurred.
        /// </summary>
        public event EventHandler MotorPositionUpdated;

        /// <summary>
        /// Raises the event, then clears the cached bounds, since moving the centre of rotation
        /// changes each axis's reachable range.
        /// </summary>
        private void OnCORUpdated()
        {
            CORUpdated?.Invoke(this, EventArgs.Empty);
            ResetBounds();
        }

        /// <summary>
        /// Only notifies. Seat offsets do not take part in the actuator layout here.
        /// </summary>
        private void OnSeatOffsetUpdated()
        {
            SeatOffsetUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Motors are allocated before the CollectionChanged handler is attached, so allocating
        /// them does not schedule extra layouts. The abstract members called here run before the
        /// subclass constructor body.
        /// </summary>
        protected FourDofsettingsBase()
        {
            CreateOrAllocateMotors();

            Motors.CollectionChanged += (s, e) => AssignPositions();
            CenterOfRotationOffset.PropertyChanged += (s, e) => OnCORUpdated();
            AxisLimitingSettings = new AxisLimitingSettingsV2(this, (MotionAxis.PitchDegrees, LimitDirection.Negative), (MotionAxis.PitchDegrees, LimitDirection.Positive), (MotionAxis.RollDegrees, LimitDirection.Both), (MotionAxis.YawDegrees, LimitDirection.Both), (MotionAxis.HeaveMm, LimitDirection.Both));
        }

        /// <summary>
        /// After JSON has filled the collection, this brings it back to four actuators, re-indexes
        /// them and hooks their events again.
        /// </summary>
        protected override void Deserialized(StreamingContext context)
        {
            CreateOrAllocateMotors();
        }

        /// <summary>
        /// IsLoading is raised around the MotorsEx read so that changes made while allocating do
        /// not trigger layouts. A single AssignPositions then runs once it is cleared.
        /// </summary>
        private void CreateOrAllocateMotors()
        {
            IsLoading = true;
            //Workaround for bad serialization
            var _ = MotorsEx;
            IsLoading = false;
            AssignPositions();
        }

        /// <summary>
        /// Json.NET adds items to the existing get-only collection, so clearing it first keeps the
        /// loaded actuators from being appended to the ones the constructor made.
        /// </summary>
        protected override void Deserializing(StreamingContext context)
        {
            Motors.Clear();
        }

        /// <summary>
        /// Starts true so nothing triggers a layout before CreateOrAllocateMotors finishes the
        /// first allocation.
        /// </summary>
        private bool _isLoading = true;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Called for each actuator at the start of every layout pass, before its positions are
        /// set.
        /// </summary>
        protected abstract void AssignActuatorsCommonValues(TActuator motor);

        /// <summary>
        /// Skips any work while loading or deserializing. In async mode the work runs on the WPF
        /// dispatcher, which needs Application.Current to exist.
        /// </summary>
        protected void AssignPositions()
        {
            if (IsDeserializing || IsLoading)
                return;
            if (UseAsync)
            {
                _assignPositionDebouncer.Schedule(AssignPositionDebounceDelay, () =>
                {
                    Application.Current.Dispatcher.Invoke(AssignPositionsCore);
                });
            }
            else
            {
                AssignPositionsCore();
            }
        }

        /// <summary>
        /// Not persisted, so loaded settings always start with synchronous layout.
        /// </summary>
        private bool _useAsync = false;
        [JsonIgnore]
        public bool UseAsync
        {
            get => _useAsync;
            set
            {
                if (_useAsync == value) return;
                _useAsync = value;
                RaisePropertyChanged(nameof(UseAsync));
            }
        }

        /// <summary>
        /// Runs under the SimulationRunner lock. The first pass sets base points and top floor
        /// projections, the second sets neutral poses, and cached copies and bounds are then
        /// cleared.
        /// </summary>
        public void AssignPositionsCore()
        {
            lock (SimulationRunner)
            {
                var i = 0;
                foreach (var motor in Motors)
                {
                    // Indices are reassigned from enumeration order on every pass, so the layout
                    // below always follows the collection's order.
                    motor.IsAutomaticPlacement = true;
                    motor.Index = i;
                    AssignActuatorsCommonValues(motor);

                    // With default distances this is 0. With a top distance of 1265 and a bottom
                    // distance of 1165 it is 50, which moves every top projection forward by 50 on
                    // Y.
                    double platformtopMiddle =
                        (FrontToRearTopActuatorsDistance - FrontToRearBottomActuatorsDistance) / 2.0;
                    // With the defaults, actuator 0 gets base point (-452.5, 582.5, 0) and
                    // actuator 1 the mirrored +X point. Actuators 2 and 3 take the rear points at
                    // Y = -582.5.
                    if (motor.Index == 0)
                    {
                        motor.MotorPosition = new Point3D(-FrontActuatorsBottomSpacing / 2,
                            FrontToRearBottomActuatorsDistance / 2, .0);
                        motor.TopLinkConfig.FloorProjection = new Point3D(-FrontActuatorsTopSpacing / 2,
                            FrontToRearTopActuatorsDistance / 2 + platformtopMiddle, .0);
                    }

                    if (motor.Index == 1)
                    {
                        motor.MotorPosition = new Point3D(FrontActuatorsBottomSpacing / 2,
                            FrontToRearBottomActuatorsDistance / 2, .0);
                        motor.TopLinkConfig.FloorProjection = new Point3D(FrontActuatorsTopSpacing / 2,
                            FrontToRearTopActuatorsDistance / 2 + platformtopMiddle, .0);
                    }

                    // The rear top X comes from RearTopActuatorsDistance while the rear base X
                    // comes from RearActuatorsBottomSpacing. Any index above 3 gets no position.
                    if (motor.Index == 2)
                    {
                        motor.MotorPosition = new Point3D(RearActuatorsBottomSpacing / 2,
                            -FrontToRearBottomActuatorsDistance / 2, .0);
                        motor.TopLinkConfig.FloorProjection = new Point3D(RearTopActuatorsDistance / 2,
                            -FrontToRearTopActuatorsDistance / 2 + platformtopMiddle, .0);
                    }

                    if (motor.Index == 3)
                    {
                        motor.MotorPosition = new Point3D(-RearActuatorsBottomSpacing / 2,
                            -FrontToRearBottomActuatorsDistance / 2, .0);
                        motor.TopLinkConfig.FloorProjection = new Point3D(-RearTopActuatorsDistance / 2,
                            -FrontToRearTopActuatorsDistance / 2 + platformtopMiddle, .0);
                    }

                    i++;
                }

                // The error flag is reset before the check, so a successful pass clears an earlier
                // error. A motor whose neutral pose is null keeps its previous neutral and current
                // positions.
                if (Motors.Any())
                {
                    ConfigurationError = false;
                    foreach (var motor in Motors)
                    {
                        // A null result means the subclass found no valid neutral pose for this
                        // actuator. Otherwise the current position is reset to that neutral pose.
                        var neutralPlatformPosition = GetDefaultMotorZOffset(motor);
                        if (neutralPlatformPosition.HasValue)
                        {
                            motor.TopLinkConfig.NeutralPlatformPosition =
                                neutralPlatformPosition.Value;

                            motor.TopLinkConfig.CurrentPosition =
                                motor.TopLinkConfig.NeutralPlatformPosition;
                        }
                        else
                        {
                            ConfigurationError = true;
                        }
                    }

                    if (ConfigurationError)
                    {
                        ConfigurationErrorMessage = "Could not compute a valid initial pose.";
                        ConfigurationError = true;
                    }
                }

                // Positions have changed, so the runner's copy and the bounds cached for the old
                // layout are both discarded.
                SimulationRunner.ClearCopy();
                ResetBounds();
            }
            MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nulling the fields makes the next bound read run EnsureBounds again. The notifications
        /// let bound views re-read, which starts that recomputation.
        /// </summary>
        private void ResetBounds()
        {
            SimulationRunner.ClearCopy();
            sixDofInputLowBound = null;
            sixDofInputHighBound = null;
            RaisePropertyChanged(nameof(SixDofInputLowBound));
            RaisePropertyChanged(nameof(SixDofInputHighBound));
        }

        /// <summary>
        /// Called by Simulate for each actuator with the desired top point in absolute coordinates.
        /// Simulate reads the actuator's IsInvalid right after this call.
        /// </summary>
        protected abstract void SolveAndUpdateMotorForPosition(TActuator motor, DVector3 pos);

        private bool _simulationError;

        [JsonIgnore]
        public bool SimulationError
        {
            get => _simulationError;
            private set
            {
                if (_simulationError == value) return;
                _simulationError = value;
                RaisePropertyChanged(nameof(SimulationError));
            }
        }

        [JsonIgnore]
        public virtual double FloorOffset => -50;

        /// <summary>
        /// Seat offsets raise SeatOffsetUpdated but, unlike the spacing values, do not re-run the
        /// actuator layout.
        /// </summary>
        private double _seatZOffset = -150;

        public double SeatZOffset
        {
            get => _seatZOffset;
            set
            {
                if (_seatZOffset == value) return;
                _seatZOffset = value;
                OnSeatOffsetUpdated();
                RaisePropertyChanged(nameof(SeatZOffset));
            }
        }

        private double _seatYOffset = 0;

        public double SeatYOffset
        {
            get => _seatYOffset;
            set
            {
                if (_seatYOffset == value) return;
                _seatYOffset = value;
                OnSeatOffsetUpdated();
                RaisePropertyChanged(nameof(SeatYOffset));
            }
        }

        public event EventHandler CORUpdated;
        public event EventHandler SeatOffsetUpdated;

        /// <summary>
        /// Reading this has side effects: it calls SetSize with 4 and CreateDefaultActuator as the
        /// factory, then re-indexes every actuator. Removing the handler before adding it keeps
        /// repeated reads from subscribing it twice.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<TActuator> MotorsEx
        {
            get
            {
                Motors.SetSize(4, i => CreateDefaultActuator(i));

                int idx = 0;
                foreach (var m in Motors)
                {
                    int nextIndex = idx++;
                    m.Index = nextIndex;
                    m.MotorRotationChanged -= Motor_MotorRotationChanged;
                    m.MotorRotationChanged += Motor_MotorRotationChanged;
                }


                return Motors;
            }
        }

        /// <summary>
        /// Any actuator's rotation change recomputes the whole layout, through the same guards and
        /// debounce as the property setters.
        /// </summary>
        private void Motor_MotorRotationChanged(object sender, EventArgs e)
        {
            AssignPositions();
        }

        /// <summary>
        /// Indexes Motors directly, so an index outside 0 to Count-1 throws.
        /// </summary>
        public IActuator GetActuator(int idx)
        {
            return Motors[idx];
        }

        public int GetActuatorCount()
        {
            return Motors.Count;
        }

        /// <summary>
        /// Returning null marks a configuration error in AssignPositionsCore. The result becomes
        /// the actuator's neutral and current position.
        /// </summary>
        protected abstract Point3D? GetDefaultMotorZOffset(TActuator firstMotor);

        protected abstract TActuator CreateDefaultActuator(int actuatorIndex);

        /// <summary>
        /// Returns at once when both bounds are cached. Otherwise it blocks while yaw, heave, pitch
        /// and roll are probed in parallel. Results are built in locals and published only after
        /// all tasks finish, so readers never see a partly filled bound.
        /// </summary>
        public void EnsureBounds()
        {
            if (this.sixDofInputLowBound != null && this.sixDofInputHighBound != null)
                return;
            var sixDofInputLowBound = new SixDofInput();
            var sixDofInputHighBound = new SixDofInput();
            Stopwatch sw = Stopwatch.StartNew();
            var tasks = new List<Task>();
            tasks.Add(
                Task.Run(() => Evaluate(sixDofInputLowBound, sixDofInputHighBound, (j, v) => j.Yaw = v)));
            tasks.Add(
                Task.Run(() => Evaluate(sixDofInputLowBound, sixDofInputHighBound, (j, v) => j.Heave = v)));
            tasks.Add(
                Task.Run(() => Evaluate(sixDofInputLowBound, sixDofInputHighBound, (j, v) => j.Pitch = v)));
            tasks.Add(
                Task.Run(() => Evaluate(sixDofInputLowBound, sixDofInputHighBound, (j, v) => j.Roll = v)));

            Task.WaitAll(tasks.ToArray());
            sw.Stop();

            this.sixDofInputLowBound = sixDofInputLowBound;
            this.sixDofInputHighBound = sixDofInputHighBound;
        }

        /// <summary>
        /// Starts two tasks that step one axis from 0 outward by 0.25, each on its own runner and a
        /// JsonCloneSimpleSameType copy. Each task writes only the property set by its setter.
        /// </summary>
        private void Evaluate(SixDofInput sixDofInputLowBound, SixDofInput sixDofInputHighBound,
            Action<SixDofInput, double> setter)
        {
            var lowTask = Task.Run(() =>
            {
                var lowRunner = new SimulationRunner();
                var g = JsonExtensions.JsonCloneSimpleSameType(this, GetType()) as ISimulationGeometry;
                double i = 0;
                // The bound is written before the scale check, so it is the first value whose
                // scale drops below 1. If the scale is at -12.25, the low bound is -12.25. After
                // 4000 steps without a drop the bound stays at ±1000.
                for (int j = 0; j < 4000; j++)
                {
                    i -= 0.25f;
                    var sample = new SixDofInput();
                    setter.Invoke(sample, i);
                    lowRunner.RunSimulation(g, sample, null, true);
                    setter.Invoke(sixDofInputLowBound, i);
                    if (lowRunner.LastScale < 1.0f)
                        break;
                }
            });


            var highTask = Task.Run(() =>
            {
                var highRunner = new SimulationRunner();
                var h = JsonExtensions.JsonCloneSimpleSameType(this, GetType()) as ISimulationGeometry;
                double i = 0;
                for (int j = 0; j < 4000; j++)
                {
                    i += 0.25f;
                    var sample = new SixDofInput();
                    setter.Invoke(sample, i);
                    highRunner.RunSimulation(h, sample, null, true);
                    setter.Invoke(sixDofInputHighBound, i);
                    if (highRunner.LastScale < 1.0f)
                        break;
                }
            });

            Task.WaitAll(lowTask, highTask);
        }


        /// <summary>
        /// Null means not yet computed. ResetBounds nulls them and EnsureBounds fills both
        /// together.
        /// </summary>
        private SixDofInput sixDofInputHighBound;
        private SixDofInput sixDofInputLowBound;


        /// <summary>
        /// Set by AssignPositionsCore whenever a neutral pose cannot be computed. It is not
        /// persisted.
        /// </summary>
        private bool _configurationError = false;

        [JsonIgnore]
        public bool ConfigurationError
        {
            get => _configurationError;
            protected set
            {
                if (_configurationError == value) return;
                _configurationError = value;
                RaisePropertyChanged(nameof(ConfigurationError));
            }
        }

        private string _configurationErrorMessage = null;

        [JsonIgnore]
        public string ConfigurationErrorMessage
        {
            get => _configurationErrorMessage;
            protected set
            {
                if (string.Equals(_configurationErrorMessage, value, StringComparison.Ordinal)) return;
                _configurationErrorMessage = value;
                RaisePropertyChanged(nameof(ConfigurationErrorMessage));
            }
        }


        /// <summary>
        /// The first read after a reset blocks until every axis probe has finished, which runs up
        /// to eight simulation loops.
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
                RaisePropertyChanged(nameof(SixDofInputLowBound));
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
                RaisePropertyChanged(nameof(SixDofInputHighBound));
            }
        }

        /// <summary>
        /// Equals(object, object) is used, so null to null counts as no change, and otherwise
        /// SixDofInput's own equality decides.
        /// </summary>
        private SixDofInput _lastAcceptedInput;

        public SixDofInput LastAcceptedInput
        {
            get => _lastAcceptedInput;
            private set
            {
                if (Equals(_lastAcceptedInput, value)) return;
                _lastAcceptedInput = value;
                RaisePropertyChanged(nameof(LastAcceptedInput));
            }
        }
    }
}
