/*
 * Holds the layout and limits of a four-actuator motion platform and turns six-axis input into
 * per-actuator targets. Geometry setters, motor collection changes and motor rotation changes all
 * lead to AssignPositions, which, either directly or debounced onto the WPF dispatcher, places the
 * four actuators in a rectangle and asks the subclass for each neutral top-link position.
 * RunSimulation combines yaw, pitch, roll, heave, haptics and centre-of-rotation translations into
 * one matrix and removes surge drift. Simulate then pushes each motor's neutral point through that
 * matrix into the subclass solver. EnsureBounds searches each axis on JSON clones for the first
 * value the runner scales below 1 and caches the results until ResetBounds clears them.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core.Maths;
using SimHub.Plugins.Motion.Geometry.AxisLimitingV2;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Geometry.Common.Actuators;
using SimHub.Plugins.Motion.Geometry.Common.Simulation;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;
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

namespace SimHub.Plugins.Motion.Geometry.Common.FourDofs;

/// <summary>
/// Base settings for a four-DOF motion platform.
/// <para>
/// Each concrete geometry knows how to assemble its motors and how the overall
/// platform is solved for a given six-DOF input.
/// </para>
/// </summary>
/// <typeparam name="TActuator">
/// The concrete actuator type managed by this geometry.
/// </typeparam>
public abstract class FourDofsettingsBase<TActuator> : GeometrySettingsBase, ISimulationGeometry, ILinearSpeedLimit, ISpeedLimitSettings, IGeometrySettings, IAngularSpeedLimit, IFourDofsettings, IActuatorSafetyRange where TActuator : IActuator
{
    /// <summary>
    /// Coalesces bursts of AssignPositions calls made while UseAsync is set, so that one recompute
    /// runs after a 50 ms quiet period.
    /// </summary>
    private readonly ThrottleDebounceDispatcher _assignPositionDebouncer = new();

    // --- Motor geometry configuration (defaults) ---

    private double frontActuatorsTopSpacing = 905d;
    /// <summary>
    /// Bottom spacings are full left-to-right widths; AssignPositionsCore places each actuator at
    /// plus or minus half of the matching spacing.
    /// </summary>
    private double rearActuatorsBottomSpacing = 905d;
    private double frontActuatorsBottomSpacing = 905d;

    /// <summary>
    /// Front-to-rear distances are full lengths; front actuators sit at +distance/2 on Y and rear
    /// actuators at -distance/2.
    /// </summary>
    private double frontToRearBottomActuatorsDistance = 1165d;
    private double frontToRearTopActuatorsDistance = 1165d;
    /// <summary>
    /// Left unset, this defaults to 0, so both rear top-link floor projections start at X = 0, a
    /// single rear pivot line, while the front top links start 905 apart.
    /// </summary>
    private double rearTopActuatorsDistance;

    // --- Motor geometry configuration (platform) ---

    /// <summary>Speed Spikes filter.</summary>
    private double actuatorsSpikeFilterDegreesPerSecond = 50;

    /// <summary>Linear Speed.</summary>
    private double actuatorsLinearSpeedLimitMmPerSecond = 500;

    // --- Geometry / runtime state ---

    private double actuatorSafetyRangePercent = 20;
    /// <summary>
    /// These safety values are only stored and announced here; changing them does not re-place the
    /// actuators.
    /// </summary>
    private double actuatorSafetyRangePredictionPercent = 5;
    private bool runScaler = true;
    /// <summary>
    /// Starts true so that AssignPositions stays a no-op until CreateOrAllocateMotors has filled
    /// the collection and cleared this flag.
    /// </summary>
    private bool isLoading = true;
    private double seatZOffset = -150;

    /// <summary>
    /// Indices 0 and 1 are the front pair and 2 and 3 the rear pair; RunSimulation, Simulate and
    /// TransformAbsolutePoint3D index 0, 2 and 3 directly, so the collection must hold four motors
    /// before a simulation runs.
    /// </summary>
    public ObservableCollection<TActuator> Motors { get; } = [];

    /// <summary>
    /// Assigns the values shared by all actuators of this geometry to <paramref name="motor"/>.
    /// </summary>
    protected abstract void AssignActuatorsCommonValues(TActuator motor);

    /// <summary>
    /// Solves the inverse kinematics for a single motor so that <paramref name="motor"/>
    /// extends or retracts to reach the given platform world position.
    /// </summary>
    /// <param name="motor">The motor to solve.</param>
    /// <param name="pos">The target world position for the motor's top link attachment point.</param>
    protected abstract void SolveAndUpdateMotorForPosition(TActuator motor, DVector3 pos);

    /// <summary>
    /// Returns the neutral platform position of the motor's top link
    /// before any simulation input is applied.
    /// </summary>
    /// <returns>
    /// Return <c>null</c> if geometry is not valid.
    /// </returns>
    protected abstract Point3D? GetDefaultMotorZOffset(TActuator firstMotor);

    /// <summary>
    /// Creates a fully initialised actuator for the motor at <paramref name="actuatorIndex"/>.
    /// <para>Called whenever the motor collection is brought to its expected size.</para>
    /// </summary>
    protected abstract TActuator CreateDefaultActuator(int actuatorIndex);

    /// <summary>
    /// Each geometry setter ignores equal values, then re-places the actuators before announcing
    /// the change, so listeners see positions that are already updated when UseAsync is false.
    /// </summary>
    public double FrontActuatorsTopSpacing { get => frontActuatorsTopSpacing; set { if (frontActuatorsTopSpacing == value) { return; } frontActuatorsTopSpacing = value; AssignPositions(); RaisePropertyChanged(); } }

    public double RearActuatorsBottomSpacing { get => rearActuatorsBottomSpacing; set { if (rearActuatorsBottomSpacing == value) { return; } rearActuatorsBottomSpacing = value; AssignPositions(); RaisePropertyChanged(); } }

    public double FrontActuatorsBottomSpacing { get => frontActuatorsBottomSpacing; set { if (frontActuatorsBottomSpacing == value) { return; } frontActuatorsBottomSpacing = value; AssignPositions(); RaisePropertyChanged(); } }

    public double FrontToRearBottomActuatorsDistance { get => frontToRearBottomActuatorsDistance; set { if (frontToRearBottomActuatorsDistance == value) { return; } frontToRearBottomActuatorsDistance = value; AssignPositions(); RaisePropertyChanged(); } }

    public double FrontToRearTopActuatorsDistance { get => frontToRearTopActuatorsDistance; set { if (frontToRearTopActuatorsDistance == value) { return; } frontToRearTopActuatorsDistance = value; AssignPositions(); RaisePropertyChanged(); } }

    /// <summary>
    /// Sets the full left-to-right width between the two rear top links; each one sits at plus or
    /// minus half of it.
    /// </summary>
    public double RearTopActuatorsDistance { get => rearTopActuatorsDistance; set { if (rearTopActuatorsDistance == value) { return; } rearTopActuatorsDistance = value; AssignPositions(); RaisePropertyChanged(); } }

    /// <summary>
    /// Speed limit setters only store the value and raise the notification; they do not trigger
    /// AssignPositions.
    /// </summary>
    public double ActuatorsSpikeFilterDegreesPerSecond { get => actuatorsSpikeFilterDegreesPerSecond; set { if (actuatorsSpikeFilterDegreesPerSecond == value) { return; } actuatorsSpikeFilterDegreesPerSecond = value; RaisePropertyChanged(); } }

    public double ActuatorsLinearSpeedLimitMmPerSecond { get => actuatorsLinearSpeedLimitMmPerSecond; set { if (actuatorsLinearSpeedLimitMmPerSecond == value) { return; } actuatorsLinearSpeedLimitMmPerSecond = value; RaisePropertyChanged(); } }

    public double ActuatorSafetyRangePercent { get => actuatorSafetyRangePercent; set { if (actuatorSafetyRangePercent == value) { return; } actuatorSafetyRangePercent = value; RaisePropertyChanged(); } }

    public double ActuatorSafetyRangePredictionPercent { get => actuatorSafetyRangePredictionPercent; set { if (actuatorSafetyRangePredictionPercent == value) { return; } actuatorSafetyRangePredictionPercent = value; RaisePropertyChanged(); } }

    /// <summary>
    /// Reads the scale reached by the runner on its last pass, which EnsureBounds uses as the
    /// signal that an input had to be reduced.
    /// </summary>
    [JsonIgnore]
    public double LastScale => SimulationRunner.LastScale;

    /// <summary>
    /// Kept out of the JSON, so it returns to true on every new or loaded instance.
    /// </summary>
    [JsonIgnore]
    public bool RunScaler { get => runScaler; set { if (runScaler == value) { return; } runScaler = value; RaisePropertyChanged(); } }

    public override void InitDefaults()
    {
    }

    /// <summary>
    /// Updates cylinder targets and geometry based on output transforms.
    /// </summary>
    public void RunSimulation(ITimeData? timeData = null)
    {
        // Drives the shared runner with this geometry and the shared SixDofInput instance, which
        // callers fill in before calling this method.
        SimulationRunner.RunSimulation(this, SixDofInput, timeData, false);
    }

    /// <summary>
    /// Tests the maximum usage of any motor in the stack, as a percentage.
    /// </summary>
    public double GetMotorsUsage()
    {
        // Starts at 0, so an empty collection reports 0 usage. The sign is dropped: usages of -40
        // and 25 report 40.
        double overall = 0;
        for (int i = 0; i < Motors.Count; i++)
        {
            double usage = Math.Abs(Motors[i].GetUsagePercent());
            if (usage > overall)
            {
                overall = usage;
            }
        }
        return overall;
    }

    /// <summary>
    /// When implemented, return 1 if the output is colliding in the hitbox.
    /// </summary>
    /// <returns>Currently not implemented so it always returns 0d</returns>
    public double GetHitBoxScore() => 0d;

    /// <summary>
    /// When fully implemented, should return 1 if we are hitting a singularity.
    /// </summary>
    /// <returns>Currently not implemented so it always returns 0d</returns>
    public double GetSingularityScore() => 0d;

    /// <summary>
    /// Try an input on the geometry.
    /// </summary>
    public bool RunSimulation(SixDofInput input)
    {
        // Half of the front-left top link's neutral Y is used as the yaw pivot, so yaw turns about
        // a point between that link and the X axis instead of about the origin.
        double seatCenterYOffset = Motors[0].TopLinkConfig.NeutralPlatformPosition.Y / 2d;

        DMatrix4x4 yawCenterPlatformTransform = DMatrix4x4.CreateRotationZ(GeometryUtilities.DegreeToRadian(input.Yaw));
        DMatrix4x4 translateBackYaw = DMatrix4x4.CreateTranslation(0f, seatCenterYOffset, 0f);

        // Translating by -offset, rotating, then translating back gives a rotation about the line
        // Y = seatCenterYOffset instead of about the origin.
        yawCenterPlatformTransform = DMatrix4x4.CreateTranslation(0f, -seatCenterYOffset, 0f) * yawCenterPlatformTransform * translateBackYaw;


        // Pitch is negated before the rotation about X, while roll is used as is for the rotation
        // about Y.
        DMatrix4x4 pitchTransform = DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(-input.Pitch));
        DMatrix4x4 rollTransform = DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(input.Roll));
        DMatrix4x4 platformRotation = pitchTransform * rollTransform * yawCenterPlatformTransform;

        // cR and cL are exact inverses, built from the same three effective offsets with opposite
        // signs, and they bracket the whole transform so that every rotation pivots about the
        // configured centre of rotation.
        DMatrix4x4 cR = DMatrix4x4.CreateTranslation(CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(), CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(), CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());
        DMatrix4x4 cL = DMatrix4x4.CreateTranslation(-CenterOfRotationOffset.GetEffectiveCenterOfRotationRightOffset(), -CenterOfRotationOffset.GetEffectiveCenterOfRotationFrontOffset(), -CenterOfRotationOffset.GetEffectiveCenterOfRotationTopOffset());

        // Heave is a plain Z translation in millimetres and is not affected by the platform
        // rotation.
        DMatrix4x4 thoribin = DMatrix4x4.CreateTranslation(0f, 0f, input.Heave);

        HapticsPose pose = input.GetHapticsPose();

        // The haptic heave vector is rotated by the platform rotation first, so the haptic
        // vibration follows the tilted seat axis instead of world Z.
        DMatrix4x4 hapticsZTranslation = DMatrix4x4.CreateTranslation(DVector3.Transform(new DVector3(0, 0, pose.Heave), platformRotation));

        // Haptic pitch and roll use the same sign rules as the main pitch and roll but have no yaw
        // part.
        DMatrix4x4 hapticsPitchTransform = DMatrix4x4.CreateRotationX(GeometryUtilities.DegreeToRadian(-pose.Pitch));
        DMatrix4x4 hapticsRollTransform = DMatrix4x4.CreateRotationY(GeometryUtilities.DegreeToRadian(pose.Roll));
        DMatrix4x4 hapticsRotation = hapticsPitchTransform * hapticsRollTransform;

        // All parts are combined into one matrix, so each motor needs only one transform in
        // Simulate.
        DMatrix4x4 finalMatrix = cL * thoribin * platformRotation * hapticsZTranslation * hapticsRotation * cR;

        //final surge compensation
        Point3D topR = Motors[3].TopLinkConfig.NeutralPlatformPosition;
        // topR and topL are taken from motors 3 and 2, the rear pair, and their midpoint is the
        // reference point for surge compensation.
        Point3D topL = Motors[2].TopLinkConfig.NeutralPlatformPosition;

        DVector3 segmentCenter = (topR.ToDVector3() + topL.ToDVector3()) / 2d;
        // The midpoint is transformed at Z = 0, so the correction measures how far the rotation
        // moves the rear pivot line along Y at floor height.
        DVector3 transformed = finalMatrix.TransformPoint(new DVector3(segmentCenter.X, segmentCenter.Y, 0));
        // A translation of the opposite Y drift cancels it. For example, if the point moves from Y
        // -582.5 to -570, the correction is -12.5, which brings it back.
        DMatrix4x4 surgeTransform = DMatrix4x4.CreateTranslation(0, -(transformed.Y - segmentCenter.Y), 0);
        LastSurgeCorrection = -(transformed.Y - segmentCenter.Y);

        finalMatrix *= surgeTransform;

        // The point is transformed again after the surge fix to record the remaining X drift; the
        // sway value is only stored and is not applied to the matrix.
        transformed = finalMatrix.TransformPoint(new DVector3(segmentCenter.X, segmentCenter.Y, 0));
        LastSwayCorrection = -(transformed.X - segmentCenter.X);

        return Simulate(finalMatrix);
    }

    /// <summary>
    /// Transforms an absolute world-space 3D point through the last rotation matrix,
    /// correcting for the vertical offset of the platform floor so that coordinates
    /// remain relative to floor level throughout the transformation.
    /// </summary>
    /// <param name="p1">The world-space point to transform.</param>
    /// <returns>The transformed point, expressed in absolute world coordinates.</returns>
    public Point3D TransformAbsolutePoint3D(Point3D p1)
    {
        // Uses the same Z pivot as Simulate, the neutral Z of motor 3, so that external points
        // move in step with the motors.
        p1.Z -= (float)Motors[3].TopLinkConfig.NeutralPlatformPosition.Z;
        var p = LastRotationMatrix.TransformPoint(p1.ToDVector3());
        return new Point3D(p.X, p.Y, p.Z + (float)Motors[3].TopLinkConfig.NeutralPlatformPosition.Z);
    }

    /// <summary>
    /// Returns true when any motor reports IsInvalid, so callers treat a true result as a failure.
    /// The matrix is stored first so that TransformAbsolutePoint3D and TryPromoteResultsFrom can
    /// reuse it.
    /// </summary>
    private bool Simulate(DMatrix4x4 finalMatrix)
    {
        LastRotationMatrix = finalMatrix;
        bool hasError = false;
        for (int i = 0; i < Motors.Count; i++)
        {
            TActuator updatedMotor = Motors[i];

            //floor the motor height
            DVector3 consolidatedPlatformPosition = updatedMotor.TopLinkConfig.NeutralPlatformPosition.ToDVector3();
            // Moving the point down by motor 3's neutral Z puts the rotation pivot at top-link
            // height instead of at the floor.
            consolidatedPlatformPosition.Z -= (float)Motors[3].TopLinkConfig.NeutralPlatformPosition.Z;

            consolidatedPlatformPosition = DVector3.Transform(consolidatedPlatformPosition, finalMatrix);

            // For the rear pair, Y is put back to its neutral value after the transform, so only
            // their X and Z follow the platform and their fore-aft position stays fixed.
            if (i >= 2)
            {
                consolidatedPlatformPosition.Y = updatedMotor.TopLinkConfig.NeutralPlatformPosition.Y;
            }

            // Adding the same Z back returns the point to absolute world coordinates before it
            // goes to the subclass solver.
            consolidatedPlatformPosition.Z += (float)Motors[3].TopLinkConfig.NeutralPlatformPosition.Z; //restore floor height

            this.SolveAndUpdateMotorForPosition(updatedMotor, consolidatedPlatformPosition);

            // Errors are collected without stopping the loop, so every motor is still solved and
            // updated even after one fails.
            hasError = hasError || updatedMotor.IsInvalid;
        }

        // Both score methods return 0, so at present only the motors' IsInvalid flags decide the
        // result.
        hasError = hasError || GetHitBoxScore() >= 1d;
        hasError = hasError || GetSingularityScore() >= 1d;
        return hasError;
    }

    public bool TryPromoteResultsFrom(ISimulationGeometry other)
    {
        // Results can only be copied from a geometry of the same actuator type.
        if (other is not FourDofsettingsBase<TActuator> otherFourDofsSettings)
        {
            return false;
        }

        // A geometry with a different motor count also returns false, so false is both the "not
        // copied" answer and the same value a successful error-free Simulate returns.
        if (otherFourDofsSettings.Motors.Count != Motors.Count)
        {
            return false;
        }

        // Replays the other geometry's stored matrix on this instance's motors instead of
        // rebuilding the matrix from input.
        return this.Simulate(otherFourDofsSettings.LastRotationMatrix);
    }

    /// <summary>
    /// Raised when one or more motor positions have been updated.
    /// </summary>
    public event EventHandler? MotorPositionUpdated;

    // --- Centre of rotation / seat offset ---

    /// <summary>
    /// Offset applied before simulation and motor kinematics are computed.
    /// </summary>
    public CenterOfRotationOffsetBase CenterOfRotationOffset { get; } = new();

    /// <summary>Raised when <see cref="CenterOfRotationOffset"/> changes.</summary>
    public event EventHandler? CORUpdated;

    // --- Simulation / safety limits ---

    /// <summary>
    /// The motion compensation settings for this geometry.
    /// </summary>
    public SixDofsMotionCompensationSettings MotionCompensationSettings { get; } = new();

    /// <summary>The last motion system bound sixdofinput values</summary>
    [JsonIgnore]
    public SixDofInput? SixDofInputLowBound
    {
        // Reading either bound can block while EnsureBounds runs its full search if the cache has
        // been cleared.
        get
        {
            EnsureBounds();
            return sixDofInputLowBound;
        }
        private set { sixDofInputLowBound = value; RaisePropertyChanged(); }
    }

    /// <summary>The last motion system bound sixdofinput values</summary>
    [JsonIgnore]
    public SixDofInput? SixDofInputHighBound
    {
        get
        {
            EnsureBounds();
            return sixDofInputHighBound;
        }
        private set { sixDofInputHighBound = value; RaisePropertyChanged(); }
    }

    /// <summary>
    /// The backing fields are assigned directly by EnsureBounds and ResetBounds, which skips the
    /// private setters' notifications.
    /// </summary>
    SixDofInput? sixDofInputHighBound = null;
    SixDofInput? sixDofInputLowBound = null;

    public void EnsureBounds()
    {
        // The search runs only when a bound is missing; ResetBounds clears both bounds, so they
        // are always rebuilt together.
        if (sixDofInputLowBound != null && sixDofInputHighBound != null)
        {
            return;
        }

        SixDofInput high = new();
        SixDofInput low = new();
        Stopwatch stopwatch = Stopwatch.StartNew();
        // With timeout at 0, each conditional WaitAll below is skipped, so all four axis searches
        // run at the same time and are joined only by the final WaitAll.
        int timeout = 0;
        var taskList = new List<Task>();

        // The four tasks share the same low and high objects, but each setter writes a different
        // axis: yaw, heave, pitch or roll.
        taskList.Add(Task.Run(() =>
        {
            Evaluate(low, high, (r, v) => { r.Yaw = v; });
        }));

        if (timeout != 0)
            Task.WaitAll([.. taskList]);

        taskList.Add(Task.Run(() =>
        {
            Evaluate(low, high, (r, v) => { r.Heave = v; });
        }));

        if (timeout != 0)
            Task.WaitAll([.. taskList]);

        taskList.Add(Task.Run(() =>
        {
            Evaluate(low, high, (r, v) => { r.Pitch = v; });
        }));

        if (timeout != 0)
            Task.WaitAll([.. taskList]);

        taskList.Add(Task.Run(() =>
        {
            Evaluate(low, high, (r, v) => { r.Roll = v; });
        }));

        if (timeout != 0)
            Task.WaitAll([.. taskList]);

        // Waits for all four axis searches before the results are published.
        Task.WaitAll([.. taskList]);

        stopwatch.Stop();

        // Both bounds are published only after every search has finished, so a getter never
        // returns a partly filled pair from this method.
        this.sixDofInputLowBound = low;
        this.sixDofInputHighBound = high;
    }

    /// <summary>
    /// Searches one axis in both directions at once, each on its own runner and its own JSON clone,
    /// so the live geometry and its runner are not changed.
    /// </summary>
    private void Evaluate( SixDofInput low, SixDofInput high, Action<SixDofInput, double> setter)
    {
        var lowRun = Task.Run(() =>
        {
            SimulationRunner runner = new();
            // The clone has the same runtime type as this instance, so the subclass solver and the
            // current geometry are used for each trial.
            ISimulationGeometry copy = JsonExtensions.JsonCloneSimpleSameType(this, this.GetType()) as ISimulationGeometry;
            double overallValue = 0;
            // Steps of 0.25 for up to 4000 iterations cap the search at plus or minus 1000 in the
            // axis unit when the runner never scales.
            for (int i = 0; i < 4000; i++)
            {
                overallValue -= 0.25;
                SixDofInput r = new SixDofInput();
                setter.Invoke(r, overallValue);
                runner.RunSimulation(copy, r, null, true);

                // The bound is written before the check, so it holds the first value that was
                // scaled. If 30.25 is the first yaw with LastScale below 1, high.Yaw becomes
                // 30.25.
                setter.Invoke(low, overallValue);
                if (runner.LastScale < 1)
                {
                    break;
                }
            }
        });

        var highRun = Task.Run(() =>
        {
            SimulationRunner runner = new();
            ISimulationGeometry copy = JsonExtensions.JsonCloneSimpleSameType(this, this.GetType()) as ISimulationGeometry;
            double overall = 0;
            for (int i = 0; i < 4000; i++)
            {
                overall += 0.25;
                SixDofInput r = new SixDofInput();
                setter.Invoke(r, overall);
                runner.RunSimulation(copy, r, null, true);

                setter.Invoke(high, overall);
                if (runner.LastScale < 1)
                {
                    break;
                }
            }
        });

        // Blocks until both directions finish, so the calling axis task completes only when its
        // low and high values are final.
        Task.WaitAll(lowRun, highRun);
    }

    // --- Loading / serialised state management ---

    [JsonIgnore]
    public SimulationRunner SimulationRunner { get; } = new();

    /// <summary>
    /// Getter-only and left out of the JSON, so one input instance lasts for the object's lifetime
    /// and callers change its fields instead of replacing it.
    /// </summary>
    [JsonIgnore]
    public SixDofInput SixDofInput { get; } = new();

    // ---- Constructor / deserialisation hooks ----

    private bool configurationError;

    [JsonIgnore]
    public bool ConfigurationError { get => configurationError; protected set { if (configurationError == value) { return; } configurationError = value; RaisePropertyChanged(); } }

    protected FourDofsettingsBase()
    {
        // Runs before the CollectionChanged subscription, so filling the default motors does not
        // start a placement for each added motor.
        CreateOrAllocateMotors();

        // Any add, remove or reorder of motors re-places all of them, because positions depend on
        // each motor's index.
        Motors.CollectionChanged += (s, e) =>
        {
            AssignPositions();
        };

        // A centre-of-rotation change raises CORUpdated and drops the cached bounds, but does not
        // re-place the actuators.
        this.CenterOfRotationOffset.PropertyChanged += (s, e) =>
        {
            OnCORUpdated();
        };

        // Pitch limits are registered per direction, while roll, yaw and heave are registered for
        // both directions at once.
        this.AxisLimitingSettings = new(this,
            (MotionAxis.PitchDegrees, LimitDirection.Negative),
            (MotionAxis.PitchDegrees, LimitDirection.Positive),
            (MotionAxis.RollDegrees, LimitDirection.Both),
            (MotionAxis.YawDegrees, LimitDirection.Both),
            (MotionAxis.HeaveMm, LimitDirection.Both));
    }

    /// <summary>
    /// Settings for the system
    /// </summary>
    public AxisLimitingSettingsV2 AxisLimitingSettings { get; }

    /// <summary>Raised when <see cref="SeatZOffset"/> or <see cref="SeatYOffset"/> changes.</summary>
    public event EventHandler? SeatOffsetUpdated;

    private void OnCORUpdated()
    {
        CORUpdated?.Invoke(this, EventArgs.Empty);
        // The bounds depend on the centre of rotation, so they are cleared here and recomputed on
        // the next read.
        ResetBounds();
    }

    private void OnSeatOffsetUpdated()
    {
        SeatOffsetUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// After JSON has filled Motors, this tops the collection up to four, re-indexes the motors,
    /// reattaches handlers and recomputes positions.
    /// </summary>
    protected override void Deserialized(StreamingContext context)
    {
        CreateOrAllocateMotors();
    }

    private void CreateOrAllocateMotors()
    {
        // IsLoading suppresses AssignPositions while MotorsEx resizes the collection, and then a
        // single placement runs after it.
        IsLoading = true;
        _ = MotorsEx;
        IsLoading = false;
        AssignPositions();
    }

    /// <summary>
    /// Emptying the collection first means the deserialised motors are added to an empty list and
    /// are not appended to the defaults made by the constructor.
    /// </summary>
    protected override void Deserializing(StreamingContext context)
    {
        Motors.Clear();
    }

    public bool IsLoading { get => isLoading; set { if (isLoading == value) { return; } isLoading = value; RaisePropertyChanged(); } }

    /// <summary>Compute and assign top-link platform attachment positions.</summary>
    protected void AssignPositions()
    {
        // Placement is skipped while loading or deserialising; CreateOrAllocateMotors runs it once
        // afterwards.
        if (IsDeserializing || IsLoading)
        {
            return;
        }

        if (UseAsync)
        {
            // Repeated calls within 50 ms collapse into one run. The work is sent to the WPF
            // dispatcher because the motors are observable objects that the UI may be bound to.
            _assignPositionDebouncer.Schedule(AssignPositionDebounceDelay, () =>
            {
                Application.Current.Dispatcher.Invoke(this.AssignPositionsCore);
            });
        }
        else
        {
            AssignPositionsCore();
        }
    }

    /// <summary>
    /// UseAsync defaults to false and is not serialised, so placement is synchronous unless a
    /// caller turns it on at runtime.
    /// </summary>
    private bool useAsync;
    private static readonly TimeSpan AssignPositionDebounceDelay = TimeSpan.FromMilliseconds(50);

    [JsonIgnore]
    public bool UseAsync { get => useAsync; set { if (useAsync == value) { return; } useAsync = value; RaisePropertyChanged(); } }

    public void AssignPositionsCore()
    {
        // Holds the SimulationRunner lock for the whole rebuild, so any code that locks the same
        // runner does not see motors in a half-placed state.
        lock (SimulationRunner)
        {
            int actuatorIndex = 0;
            foreach (var actuator in Motors)
            {
                actuator.IsAutomaticPlacement = true;
                actuator.Index = actuatorIndex;
                this.AssignActuatorsCommonValues(actuator);
                // Half of the top-versus-bottom length difference is added to every top Y. With
                // top 1265 and bottom 1165, the offset is 50: the front top Y is 682.5 and the
                // rear top Y is -582.5, so the rear top stays above the rear base.
                double offset = (FrontToRearTopActuatorsDistance - FrontToRearBottomActuatorsDistance) / 2;
                if (actuator.Index == 0)
                {
                    // Motor 0 is front-left, with negative X and positive Y. Its base uses the
                    // bottom spacing and its floor projection uses the top spacing.
                    actuator.MotorPosition = new Point3D(-FrontActuatorsBottomSpacing / 2, FrontToRearBottomActuatorsDistance / 2, 0);
                    actuator.TopLinkConfig.FloorProjection = new Point3D(-FrontActuatorsTopSpacing / 2, FrontToRearTopActuatorsDistance / 2 + offset, 0);
                }

                if (actuator.Index == 1)
                {
                    actuator.MotorPosition = new Point3D(FrontActuatorsBottomSpacing / 2, FrontToRearBottomActuatorsDistance / 2, 0);
                    actuator.TopLinkConfig.FloorProjection = new Point3D(FrontActuatorsTopSpacing / 2, FrontToRearTopActuatorsDistance / 2 + offset, 0);
                }

                // Motor 2 is rear-right, with positive X and negative Y. Its top projection uses
                // RearTopActuatorsDistance, which is a separate setting from the bottom spacing.
                if (actuator.Index == 2)
                {
                    actuator.MotorPosition = new Point3D(RearActuatorsBottomSpacing / 2, -FrontToRearBottomActuatorsDistance / 2, 0);
                    // Motor 3 is the rear-left mirror of motor 2; its neutral Z later becomes the
                    // pivot height in Simulate.
                    actuator.TopLinkConfig.FloorProjection = new Point3D(RearTopActuatorsDistance / 2, -FrontToRearTopActuatorsDistance / 2 + offset, 0);
                }

                if (actuator.Index == 3)
                {
                    actuator.MotorPosition = new Point3D(-RearActuatorsBottomSpacing / 2, -FrontToRearBottomActuatorsDistance / 2, 0);
                    actuator.TopLinkConfig.FloorProjection = new Point3D(-RearTopActuatorsDistance / 2, -FrontToRearTopActuatorsDistance / 2 + offset, 0);
                }
                actuatorIndex++;
            }

            // ConfigurationError is reset first and set again by any motor whose neutral position
            // cannot be computed; the other motors still get their new positions.
            if (Motors.Any())
            {
                ConfigurationError = false;
                foreach (var actuator in Motors)
                {
                    // Apply the computed platform position to every actuator.
                    Point3D? newZ = GetDefaultMotorZOffset(actuator);
                    // CurrentPosition is reset to the neutral position, so after a geometry change
                    // each motor starts from rest instead of its last simulated pose.
                    if (newZ != null)
                    {
                        actuator.TopLinkConfig.NeutralPlatformPosition = newZ.Value;
                        actuator.TopLinkConfig.CurrentPosition = actuator.TopLinkConfig.NeutralPlatformPosition;
                    }
                    else
                    {
                        ConfigurationError = true;
                    }
                }

                // The message is written only when at least one motor failed to return a position.
                if (ConfigurationError)
                {
                    ConfigurationErrorMessage = "Could not compute a valid initial pose.";
                    ConfigurationError = true;
                }
            }
            // The cached runner copy is cleared because it was built from the old geometry.
            SimulationRunner.ClearCopy();

            ResetBounds();
        }

        // Raised outside the lock. When UseAsync is on, it is raised on the dispatcher after the
        // debounced run.
        MotorPositionUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clears the runner copy and both cached bounds, then announces both properties, so bound UI
    /// reads them again and starts a new search.
    /// </summary>
    private void ResetBounds()
    {
        SimulationRunner.ClearCopy();
        sixDofInputLowBound = null;
        sixDofInputHighBound = null;
        RaisePropertyChanged(nameof(SixDofInputLowBound));
        RaisePropertyChanged(nameof(SixDofInputHighBound));
    }

    private string? configurationErrorMessage;

    [JsonIgnore]
    public string? ConfigurationErrorMessage { get => configurationErrorMessage; protected set { if (string.Equals(configurationErrorMessage, value, StringComparison.Ordinal)) { return; } configurationErrorMessage = value; RaisePropertyChanged(); } }

    private bool simulationError;

    [JsonIgnore]
    public bool SimulationError { get => simulationError; private set { if (simulationError == value) { return; } simulationError = value; RaisePropertyChanged(); } }

    /// <summary>
    /// A fixed value that subclasses may override; it is not serialised.
    /// </summary>
    [JsonIgnore]
    public virtual double FloorOffset { get { return -50; } }


    /// <summary>The last applied linear acceptable values</summary>
    public SixDofInput? LastAcceptedInput { get => lastAcceptedinput; private set { if (Equals(lastAcceptedinput, value)) { return; } lastAcceptedinput = value; RaisePropertyChanged(); } }

    /// <summary>
    /// The backing field of LastAcceptedInput, a property that is only ever set through its private
    /// setter.
    /// </summary>
    SixDofInput? lastAcceptedinput = null;
    private double seatYOffset;
    /// <summary>
    /// The value of the surge correction at the last calculation
    /// </summary>
    public double LastSurgeCorrection { get => lastSurgeCorrection; set { if (lastSurgeCorrection == value) { return; } lastSurgeCorrection = value; RaisePropertyChanged(); } }

    private double lastSurgeCorrection = 0;

    /// <summary>
    /// The value of the sway correction at the last calculation
    /// </summary>
    public double LastSwayCorrection { get => lastSwayCorrection; set { if (lastSwayCorrection == value) { return; } lastSwayCorrection = value; RaisePropertyChanged(); } }

    private double lastSwayCorrection = 0;

    /// <summary>
    /// The last effective transformation matrix applied to the motors
    /// </summary>
    [JsonIgnore]
    public DMatrix4x4 LastRotationMatrix { get; private set; } = DMatrix4x4.Identity;
    /// <summary>
    /// Seat offsets only raise SeatOffsetUpdated and the property change; they do not re-place the
    /// actuators or clear the bounds.
    /// </summary>
    public double SeatZOffset { get => seatZOffset; set { if (seatZOffset == value) { return; } seatZOffset = value; OnSeatOffsetUpdated(); RaisePropertyChanged(); } }

    public double SeatYOffset { get => seatYOffset; set { if (seatYOffset == value) { return; } seatYOffset = value; OnSeatOffsetUpdated(); RaisePropertyChanged(); } }

    /// <summary>
    /// The getter has side effects: it resizes Motors to four using CreateDefaultActuator, rewrites
    /// each Index and reattaches the rotation handler. It is kept out of the JSON so that
    /// serialising does not touch it.
    /// </summary>
    [JsonIgnore]
    public ObservableCollection<TActuator> MotorsEx
    {
        get
        {
            // Ensure exactly 4 motors, filling in defaults as needed.
            Motors.SetSize(4, i => CreateDefaultActuator(i));

            // Keep Index aligned with collection position.
            int index = 0;
            foreach (var motor in Motors)
            {
                motor.Index = index++;
                // Removing the handler before adding it keeps exactly one subscription per motor,
                // however many times this getter is read.
                motor.MotorRotationChanged -= this.Motor_MotorRotationChanged;
                motor.MotorRotationChanged += this.Motor_MotorRotationChanged;
            }
            return Motors;
        }
    }

    /// <summary>
    /// A motor rotation change re-places all actuators, which is debounced like the other triggers
    /// when UseAsync is set.
    /// </summary>
    private void Motor_MotorRotationChanged(object? sender, EventArgs e)
    {
        this.AssignPositions();
    }

    /// <summary>
    /// Uses the collection indexer, so an index outside 0 to Count - 1 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public IActuator GetActuator(int idx)
    {
        return this.Motors[idx];
    }

    /// <summary>
    /// Returns the live count, which is four once MotorsEx has been read.
    /// </summary>
    public int GetActuatorCount()
    {
        return this.Motors.Count;
    }
}
