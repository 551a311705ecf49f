/*
 * Turns each telemetry snapshot into a grouped motion state for one motion device. Process first
 * resets profile state on a profile change or session restart and runs SafetyChecks. While the car
 * is live it then attenuates inputs after gear changes, landings and at low speed, detects
 * acceleration crashes, sums every available effect into the state and smooths it. The result
 * passes through the crash transition and then the motion-state transition. Fields hold the
 * previous frame's gear, ground contacts, input and state, so Process must run once per frame in
 * order; the external crash and session restart flags are consumed on the next call.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Filters;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;
using Simhub.Plugins.Motion.Settings;
using SimHub.Motion;
using SimHub.Plugins.Motion;
using System;
using System.Collections.Generic;
using System.Linq;
using static SimHub.Plugins.Motion.Transitions.SimpleDoubleTransition;
using static System.Math;

namespace SimHub.Plugins.Motion.Core
{
    internal partial class EffectsProcessor
    {
        /// <summary>
        /// Soft transition applied last to every output; restarted on settings or profile change,
        /// session restart, surge artefacts and telemetry timing gaps.
        /// </summary>
        public SwitchEffectResultTransition motionStateTransition { get; } = new SwitchEffectResultTransition(true, 0.2);
        /// <summary>
        /// Crash protection transition, triggered through StartCrashTransition and applied to the
        /// state just before motionStateTransition.
        /// </summary>
        internal CrashEffectResultTransition crashStateTransition = new CrashEffectResultTransition();
        /// <summary>
        /// Per-axis protection triggered on the axes of an effect whose settings changed, applied
        /// to the summed state before global smoothing.
        /// </summary>
        internal SwitchEffectResultTransition switchEffectResultTransition = new SwitchEffectResultTransition(false, 0.6);

        /// <summary>
        /// Input transitions started on gear changes or landings; Process applies them to the
        /// snapshot in the order acceleration, belt, flight.
        /// </summary>
        private AccelerationTransition accelerationTransition = new AccelerationTransition();
        private PositionTransition flightPositionTransition = new PositionTransition();
        private BeltAccelerationTransition beltAccelerationTransition = new BeltAccelerationTransition();
        /// <summary>
        /// One gain ramp per (category, target), created on first use in RetrieveGains and never
        /// removed, so a changed gain slides towards its new value instead of jumping.
        /// </summary>
        private Dictionary<(MotionCategory, MotionTarget), SimpleDoubleTransition> gains = new Dictionary<(MotionCategory, MotionTarget), SimpleDoubleTransition>();
        /// <summary>
        /// Ramps the profile's GlobalSmoothing value the same way as the category gains.
        /// </summary>
        private SimpleDoubleTransition smoothingGain = new SimpleDoubleTransition(25);
        private LowSpeedDampener LowSpeedDampener = new LowSpeedDampener();
        /// <summary>
        /// Starts at "-", the same value Process substitutes for a null gear, so a null gear on the
        /// first frame does not count as a gear change.
        /// </summary>
        private string oldGear = "-";
        /// <summary>
        /// Smoothing filters for the primary and secondary states; nulled when smoothing is off or
        /// the car is not live, so that smoothing restarts from a fresh filter instead of old
        /// history.
        /// </summary>
        private FilterBasicSmoothingMotionState FilterBasicSmoothingMotionState = new FilterBasicSmoothingMotionState();
        private FilterBasicSmoothingMotionState FilterBasicSmoothingMotionStateSecondary = new FilterBasicSmoothingMotionState();
        /// <summary>
        /// Ground contact count of the previous frame; only an increase is treated as a landing.
        /// </summary>
        private int oldFlightGroundContactsCount;
        /// <summary>
        /// Previous frame's input; on the first frame it is set to the current snapshot, so the
        /// frame-to-frame deltas compare a snapshot with itself.
        /// </summary>
        private IMotionInputData oldMotionData;
        /// <summary>
        /// State of the previous frame before the crash and motion transitions, used to hold yaw
        /// while paused.
        /// </summary>
        private GroupedMotionState lastMotionState;
        private MotionEffectsProfile lastProfile;
        /// <summary>
        /// Latch so an abnormal surge run is logged only on its first frame.
        /// </summary>
        private bool skippingData;
        /// <summary>
        /// Latches so a crash episode is logged, recorded and sounded once, while the protection is
        /// still retriggered on every frame above the threshold.
        /// </summary>
        private bool inCrashAcceleration;
        private bool inCrashAngle;
        // Max absolute delta of change over the vectorial accelerations change of an crash alert session 
        // (a session is from a first alert to the last alert, until the crash decreases below the limit)
        private double maxCrashDelta;
        // Time t witch the crash sessin begais
        private double crashStartTimeMs;
        // Last time that an crash was detected above the trehold
        private double lastCrashThresholdTimeMs;
        private const double CrashExitDebounceMs = 50.0; // don't cut off early if a crash alert is immediately followed by another. At minimun the crash sustains for this amout of time.
        /// <summary>
        /// Wall-clock time of the last short timing-gap log, shared by the Info and Debug messages
        /// to throttle them to one per 500 ms.
        /// </summary>
        private DateTime lastSuspiciousshortTime = DateTime.UtcNow;

        public IMotionInputData LastMotionData { get; private set; }

        /// <summary>
        /// Set by TriggerCrashProtection and cleared by SafetyChecks when it starts the crash
        /// transition.
        /// </summary>
        public bool ExternalCrashTrigger { get; private set; }

        public bool SessionRestart { get; private set; }

        /// <summary>
        /// Refreshes the crash multiplier, flags continuous yaw from the primary geometry (false
        /// when the device or geometry is null) and triggers protection at the snapshot time;
        /// detectors call it on every frame their condition holds.
        /// </summary>
        public void StartCrashTransition(MotionDevice motionDevice, ITimeData timeData, double durationMs, double deferredMs = 0, double initialMerginFactor = 0, bool canBeOverridden = true)
        {
            SetCrashMultiplier(motionDevice);
            crashStateTransition.IsContinuousYaw = motionDevice?.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.IsContinuousYawEnabled() ?? false;
            crashStateTransition.TriggerProtection(timeData);
        }

        private void SetCrashMultiplier(MotionDevice motionDevice)
        {
            crashStateTransition.SetMultiplier(motionDevice.CurrentProfile.ProfileSettings.GetCrashFilterMultiplier());
        }

        internal GroupedMotionState Process(MotionDevice motionDevice, MotionInputDataSnapshot motionData)
        {
            // Keeps the filters tracker's protection alive on every frame of a running crash
            // transition.
            if (crashStateTransition.InTransition)
            {
                motionDevice.FiltersTracker.KeepProtectionAlive();
            }

            // Done every frame so a changed crash filter multiplier in the profile applies at
            // once.
            SetCrashMultiplier(motionDevice);

            ///
            /// Retrieval of the current running profile
            /// 
            oldMotionData = oldMotionData ?? motionData;
            // Null gear is mapped to "-" so it compares equal to the initial oldGear.
            string gear = motionData.Gear ?? "-";

            MotionEffectsProfile profile = motionDevice.CurrentProfile;

            /// === Resets

            /// Starts a transition if profile has changed. This is required so that profile game state are reset
            if (profile.HasSettingsChanged())
            {
                // Settings edits inside the same profile trigger this transition; the block below
                // only reacts to a different profile object.
                motionStateTransition.StartTransition(motionData.TimeData, 150);
            }

            /// Soft reset-transition if the profile has changed
            if (profile != lastProfile)
            {
                // Reinit gains so that they don't smoothen out
                profile.ResetStates();
                // Transition to reset many other values
                motionStateTransition.StartTransition(motionData.TimeData, 0, 500);
            }

            // One-shot flag from TriggerSessionRestart, handled like a profile switch.
            if (SessionRestart)
            {
                SessionRestart = false;
                // Reinit gains so that they don't smoothen out
                profile.ResetStates();
                // Transition to reset many other values
                motionStateTransition.StartTransition(motionData.TimeData, 0, 500);
            }

            /// === Safety and soft transitions on data skipping
            SafetyChecks(motionData, profile, motionDevice);

            // Running settings with category gains and global smoothing replaced by their ramped
            // values for this frame.
            ProfileSettings profileSettings = GetProfileRunningSettings(motionData.TimeData, profile);
            string stateKind = GetStateSignature(profileSettings, motionData, motionDevice);
            GroupedMotionState state = new GroupedMotionState() { StateKind = stateKind, PrimaryState = new MotionState() };

            // Effects, input attenuation and acceleration crash detection run only when the game
            // is connected, unpaused and in car; otherwise the state stays an empty primary state
            // apart from the yaw hold and wind values below.
            if (motionData.GameConnected && !motionData.GamePaused && motionData.InCar)
            {
                /// === Detect gear change and add special effects on gear change
                if ((gear != oldGear || motionData.GearChangeFromInputs))
                {
                    if (profileSettings.RemoveGearChangeArtefacts)
                    {
                        // The last argument is 1 minus the rate percent, e.g. a rate of 30 gives
                        // 0.7 and a rate of 100 gives 0.
                        accelerationTransition.StartTransition(motionData.TimeData, profileSettings.RemoveGearChangeArtefactsDelay, 0, 1 - profileSettings.RemoveGearChangeArtefactsRate / 100);
                    }
                    if (profileSettings.BeltRemoveGearChangeArtefacts)
                    {
                        beltAccelerationTransition.StartTransition(motionData.TimeData, profileSettings.BeltRemoveGearChangeArtefactsDelay, 0, 1 - profileSettings.BeltRemoveGearChangeArtefactsRate / 100);
                    }
                }

                /// === Add special effects on flight ending
                if (oldFlightGroundContactsCount < motionData.FlightGroundContactsCount)
                {
                    if (profileSettings.RemoveFlightTouchArtefacts)
                    {
                        flightPositionTransition.StartTransition(motionData.TimeData, profileSettings.RemoveFlightTouchArtefactsDelay, 0, 1 - profileSettings.RemoveFlightTouchArtefactsRate / 100);
                    }

                    if (profileSettings.BeltRemoveFlightTouchArtefacts)
                    {
                        beltAccelerationTransition.StartTransition(motionData.TimeData, profileSettings.BeltRemoveFlightTouchArtefactsDelay, 0, 1 - profileSettings.BeltRemoveFlightTouchArtefactsRate / 100);
                    }
                }

                /// === Crash detection
                if (profileSettings.CrashDetectionAccelerations && profile.ProfileSettings.CrashDetectionEnabled)
                {
                    if (profileSettings.CrashDetectionAccelerationsDeltaMode)
                    {
                        ProcessCrashAccelerationDelta(motionDevice, motionData, profileSettings);
                    }
                    else
                    {
                        ProcessCrashAccelerationAbsolute(motionDevice, motionData, profileSettings);
                    }
                }

                /// === Apply motion data changes
                motionData = accelerationTransition.DoTransition(motionData.TimeData, motionData);
                motionData = beltAccelerationTransition.DoTransition(motionData.TimeData, motionData);
                motionData = flightPositionTransition.DoTransition(motionData.TimeData, motionData);

                motionData = this.LowSpeedDampener.Dampen(motionData, profileSettings);

                // Resets profile states when the previous frame was not connected or not in car,
                // i.e. on entering the car.
                if (oldMotionData?.GameConnected != true || oldMotionData?.InCar != true)
                {
                    profile.ResetStates();
                }

                // Fetched once per frame; it must contain every target used by an available
                // effect, since the indexer below throws on a missing key.
                Dictionary<MotionTarget, AxisCapabilities> axisCapabilitiesCache = motionDevice.GeometryAggregator.GetAllAxisCapabilities();

                switchEffectResultTransition.IsContinuousYaw = motionDevice.GeometryAggregator?.GetGeometry(MotionTarget.Primary)?.IsContinuousYawEnabled() ?? false;

                /// === Iterate over all pluginvs
                for (int i = 0; i < profile.Effects.Count; i++)
                {

                    IMotionEffect effect = profile.Effects[i];

                    // Taken before GetMotionState so it still holds the axes the effect drove last
                    // time; on a settings change both old and new axes are protected, covering
                    // axes the effect no longer uses.
                    HashSet<MotionAxis> oldAxis = effect.GetLastGeneratedAxis();

                    // Effects unavailable on this platform or game add nothing and trigger no
                    // protection.
                    if (effect.IsAvailableOnCurrentPlatform && effect.AvailableOnCurrentGame)
                    {
                        double gain = GetGain(effect, profileSettings);
                        IList<MotionEffectComponent> value = effect.GetMotionState(motionDevice.GetGeometry(effect.MotionTarget), motionData, axisCapabilitiesCache[effect.MotionTarget], gain);

                        bool effectChanged = effect.HasSettingsChanged();

                        for (int j = 0; j < value.Count; j++)
                        {
                            MotionEffectComponent component = value[j];
                            // Components from all effects are summed per target and axis.
                            state.AddToAxis(component.MotionTarget, component.MotionAxis, component.OutputValueWithGain);

                            if (effectChanged)
                            {
                                switchEffectResultTransition.TriggerProtection(motionData.TimeData, component.MotionAxis);
                            }
                        }

                        if (effectChanged)
                        {
                            foreach (MotionAxis axis in oldAxis)
                            {
                                switchEffectResultTransition.TriggerProtection(motionData.TimeData, axis);
                            }
                        }

                    }
                }

                // Yaw is normalised on the summed state, before the switch transition and
                // smoothing work on it.
                state.PrimaryState?.NormalizeYaw();
                state.SecondaryState?.NormalizeYaw();

                state = switchEffectResultTransition.DoTransition(motionData.TimeData, state);
                

                // Uses the ramped smoothing value, so filtering switches off only once the ramp
                // reaches 0; a nulled filter is recreated here.
                if (profileSettings.GlobalSmoothing > 0)
                {
                    FilterBasicSmoothingMotionState = FilterBasicSmoothingMotionState ?? new FilterBasicSmoothingMotionState();
                    FilterBasicSmoothingMotionState.Process(profileSettings.GlobalSmoothing, state.PrimaryState);

                    FilterBasicSmoothingMotionStateSecondary = FilterBasicSmoothingMotionStateSecondary ?? new FilterBasicSmoothingMotionState();
                    FilterBasicSmoothingMotionStateSecondary.Process(profileSettings.GlobalSmoothing, state.SecondaryState);
                }
                else
                {
                    FilterBasicSmoothingMotionState = null;
                    FilterBasicSmoothingMotionStateSecondary = null;
                }
            }
            else
            {
                // Leaving the car drops the smoothing history and clears the acceleration crash
                // latch; the delta-mode timing fields are overwritten on the next crash start.
                FilterBasicSmoothingMotionState = null;
                FilterBasicSmoothingMotionStateSecondary = null;
                inCrashAcceleration = false;
            }

            // With continuous yaw and the game paused, yaw copies the previous frame's yaw; since
            // each paused frame stores that value again, yaw stays fixed for the whole pause.
            if (motionDevice.Geometry.IsContinuousYawEnabled() && motionData?.GamePaused == true)
            {
                state.PrimaryState.YawDegrees = lastMotionState?.PrimaryState?.YawDegrees ?? 0;
            }

            if (motionDevice.HasWind)
            {
                // Wind output percentages are copied into the primary state on every frame, live
                // or not.
                state.PrimaryState.ExtraWindCenterPercent = motionDevice.WindMotionAdapter.Settings.OutputStatus.Center;
                state.PrimaryState.ExtraWindLeftPercent = motionDevice.WindMotionAdapter.Settings.OutputStatus.Left;
                state.PrimaryState.ExtraWindRightPercent = motionDevice.WindMotionAdapter.Settings.OutputStatus.Right;
            }

            // Stored after processing so the next frame compares against this one; in a live frame
            // these hold the attenuated snapshot, not the raw input.
            LastMotionData = motionData;
            lastProfile = profile;
            oldGear = gear;
            oldFlightGroundContactsCount = motionData.FlightGroundContactsCount;
            oldMotionData = motionData;
            lastMotionState = state;

            // Crash protection wraps the state first and the motion-state transition is applied
            // last to its output.
            GroupedMotionState crashState = crashStateTransition.DoTransition(motionData.TimeData, state);
            return motionStateTransition.DoTransition(motionData.TimeData, crashState);
        }

        /// <summary>
        /// Triggers when any single axis magnitude reaches the threshold, e.g. threshold 40 with
        /// surge −45 (45 ≥ 40); positive heave can be zeroed first so only negative heave counts.
        /// </summary>
        private void ProcessCrashAccelerationAbsolute(MotionDevice motionDevice, IMotionInputData motionData,
            ProfileSettings profileSettings)
        {
            float heave = Abs(motionData.AccelerationHeave);
            if (profileSettings.CrashDetectionAccelerationsIgnorePositiveHeave && motionData.AccelerationHeave > 0)
            {
                heave = 0;
            }

            if (
                new[] { heave, Abs(motionData.AccelerationSurge), Abs(motionData.AccelerationSway) }
                .Any(i => i >= profileSettings.CrashDetectionAccelerationThreshold)
            )
            {
                if (!inCrashAcceleration)
                {
                    string msg = $"Acceleration threshold {profileSettings.CrashDetectionAccelerationThreshold} ms2 exceeded : " +
                        $"heave {motionData.AccelerationHeave:0.0}, " +
                        $"surge {motionData.AccelerationSurge:0.0}, " +
                        $"sway {motionData.AccelerationSway:0.0}";
                    MotionLogging.Current.Info($"Motion : Crash detector, {msg}");
                    motionDevice.FiltersTracker.AddCrashDetection(msg);
                    inCrashAcceleration = true;

                    CrashAudioFeedback(motionDevice);
                }
                // Retriggered on every frame above the threshold, keeping protection active for
                // the whole episode.
                StartCrashTransition(motionDevice, motionData.TimeData, profileSettings.CrashDetectionAccelerationsDuration, CrashExitDebounceMs, 1 - profileSettings.CrashDetectionAccelerationsRate / 100);
            }
            else
            {
                if (inCrashAcceleration)
                {
                    MotionLogging.Current.Info($"Motion : Crash detector, acceleration now below the threshold");
                }
                inCrashAcceleration = false;
            }
        }

        /// <summary>
        /// Delta mode measures the jump between consecutive frames; it enters on a jump at or above
        /// the threshold and leaves only after CrashExitDebounceMs without one.
        /// </summary>
        private void ProcessCrashAccelerationDelta(MotionDevice motionDevice, IMotionInputData motionData,
            ProfileSettings profileSettings)
        {
            // With the previous snapshot absent nothing is evaluated and the crash state is left
            // unchanged.
            if (oldMotionData != null)
            {
                float surge = motionData.AccelerationSurge;
                float sway = motionData.AccelerationSway;
                // Positive heave is zeroed in both frames alike, so a swing from positive heave
                // counts only its negative side.
                float heave = profileSettings.CrashDetectionAccelerationsIgnorePositiveHeave && motionData.AccelerationHeave > 0
                    ? 0
                    : motionData.AccelerationHeave;

                float surgeOld = oldMotionData.AccelerationSurge;
                float swayOld = oldMotionData.AccelerationSway;
                float heaveOld = profileSettings.CrashDetectionAccelerationsIgnorePositiveHeave && oldMotionData.AccelerationHeave > 0
                    ? 0
                    : oldMotionData.AccelerationHeave;

                // Measures the 3D euclidian distance between the acceleration vectors
                double accelerationsDelta = Sqrt(
                    Pow(surge - surgeOld, 2) +
                    Pow(sway - swayOld, 2) +
                    Pow(heave - heaveOld, 2)
                );

                // Example: surge 2→−30, sway 0→24, heave 0→0 gives √(32²+24²) = 40, which meets a
                // threshold of 40.
                if (accelerationsDelta >= profileSettings.CrashDetectionAccelerationThreshold)
                {
                    // Save last above threshold detection time
                    lastCrashThresholdTimeMs = motionData.TimeData.TimeMs;

                    if (!inCrashAcceleration)
                    {
                        // New crash
                        string msg = $"Acceleration vector delta threshold {profileSettings.CrashDetectionAccelerationThreshold:0.00} m/s² exceeded " +
                                    $"(Δ={accelerationsDelta:0.00}): " +
                                    $"Surge {surgeOld:0.0}→{surge:0.0}, " +
                                    $"Sway {swayOld:0.0}→{sway:0.0}, " +
                                    $"Heave {heaveOld:0.0}→{heave:0.0}";
                        MotionLogging.Current.Info($"Motion : Crash detector, {msg}");
                        motionDevice.FiltersTracker.AddCrashDetection(msg);
                        inCrashAcceleration = true;

                        // Peak and start time are reset only when a new episode begins; they feed
                        // the exit log.
                        maxCrashDelta = accelerationsDelta;
                        crashStartTimeMs = motionData.TimeData.TimeMs;

                        CrashAudioFeedback(motionDevice);
                    }
                    else if (accelerationsDelta > maxCrashDelta)
                    {
                        // Track peak intensity during crash
                        maxCrashDelta = accelerationsDelta;
                    }

                    StartCrashTransition(motionDevice, motionData.TimeData, profileSettings.CrashDetectionAccelerationsDuration, CrashExitDebounceMs, 1 - profileSettings.CrashDetectionAccelerationsRate / 100);
                }
                else
                {
                    double currentTimeMs = motionData.TimeData.TimeMs;
                    double timeSinceLastCrash = currentTimeMs - lastCrashThresholdTimeMs;

                    // Example: last jump above threshold at 1000 ms; frames at 1020 and 1040 stay
                    // in crash, a frame at 1050 exits.
                    if (inCrashAcceleration && timeSinceLastCrash >= CrashExitDebounceMs)
                    {
                        // Only exit crash state if threshold hasn't been exceeded for at least CrashExitDebounceMs
                        double crashDurationMs = currentTimeMs - crashStartTimeMs;
                        MotionLogging.Current.Info($"Motion : Crash detector, acceleration vector delta now below threshold. " +
                                                $"Crash lasted {crashDurationMs:0}ms, max Δ={maxCrashDelta:0.00} m/s²");
                        inCrashAcceleration = false;
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame guards run before effects: surge artefacts, the external crash trigger,
        /// pitch/roll crash detection and telemetry timing gaps. The timing part can return early,
        /// but it is the last step.
        /// </summary>
        private void SafetyChecks(IMotionInputData motionData, MotionEffectsProfile profile, MotionDevice motionDevice)
        {
            // Surge beyond 500 m/s² is treated as a data artefact; the soft transition restarts on
            // every such frame while the log fires only on the first.
            if (Abs(motionData.AccelerationSurge) > 500)
            {
                if (!skippingData)
                {
                    MotionLogging.Current.Info($"Motion : Abnormal motion data artefact detected : surge {motionData.AccelerationSurge}m/s²");
                }
                skippingData = true;
                //Smoothing
                motionStateTransition.StartTransition(motionData.TimeData, 800);
            }
            else
            {
                skippingData = false;
            }

            if (ExternalCrashTrigger)
            {
                // Cleared before acting, so each TriggerCrashProtection call fires the protection
                // once.
                ExternalCrashTrigger = false;

                string msg = $"External crash protection trigerred";
                MotionLogging.Current.Info($"Motion : Crash detector, {msg}");
                motionDevice.FiltersTracker.AddCrashDetection(msg);
                CrashAudioFeedback(motionDevice);
                StartCrashTransition(motionDevice, motionData.TimeData, 500);
            }

            // Angle detection sums the absolute pitch change and roll change between consecutive
            // frames; it runs regardless of game or car state.
            if (oldMotionData != null && profile.ProfileSettings.CrashDetectionAngles && profile.ProfileSettings.CrashDetectionEnabled)
            {
                float rolldelta = Abs(motionData.OrientationRollDegrees - oldMotionData.OrientationRollDegrees);
                // Handles roll wrapping at ±180: −170 → 175 gives a raw delta of 345, which
                // straddles ±160 and is corrected to |345 − 360| = 15.
                if (rolldelta > 300 && Min(motionData.OrientationRollDegrees, oldMotionData.OrientationRollDegrees) < -160 && Max(motionData.OrientationRollDegrees, oldMotionData.OrientationRollDegrees) > 160)
                {
                    MotionLogging.Current.Info($"Motion : Roll-over detected {oldMotionData.OrientationRollDegrees} => {motionData.OrientationRollDegrees}");
                    rolldelta = Abs(rolldelta - 360);
                }

                float delta = Abs(motionData.OrientationPitchDegrees - oldMotionData.OrientationPitchDegrees) + rolldelta;

                // Strictly greater than the threshold; equality does not trigger.
                if (delta > profile.ProfileSettings.CrashDetectionAnglesThreshold)
                {
                    if (!inCrashAngle)
                    {
                        string msg = $"Pitch/roll change threshold exceeded ({delta:0.0}° cumulated) : " +
                            $"pitch {oldMotionData.OrientationPitchDegrees:0.0} => {motionData.OrientationPitchDegrees:0.0}, " +
                            $"roll {oldMotionData.OrientationRollDegrees:0.0} => {motionData.OrientationRollDegrees:0.0}";
                        MotionLogging.Current.Info($"Motion : Crash detector, {msg}");
                        motionDevice.FiltersTracker.AddAngularCrashDetection(msg);
                        CrashAudioFeedback(motionDevice);
                        inCrashAngle = true;
                    }
                    StartCrashTransition(motionDevice, motionData.TimeData, profile.ProfileSettings.CrashDetectionAnglesDuration);
                }
                else
                {
                    if (inCrashAngle)
                    {
                        MotionLogging.Current.Info($"Motion : Crash detector, pitch/roll change now under the threshold");
                    }
                    inCrashAngle = false;
                }
            }
            else
            {
                inCrashAngle = false;
            }

            // Timing gaps are checked only when the previous frame was connected and unpaused,
            // using the source timestamps.
            if (oldMotionData?.GameConnected == true && oldMotionData?.GamePaused == false)
            {
                var delta = motionData.SourceTimeData.TimeMs - oldMotionData.SourceTimeData.TimeMs;
                // Gaps of 10 s or more are ignored entirely.
                if (delta < 10000)
                {
                    // Gaps above 100 ms start a soft transition with min(800, 300 + gap): 250 ms
                    // gives 550 and 600 ms gives 800.
                    if (delta > 100)
                    {
                        if (delta > CrashExitDebounceMs)
                        {
                            MotionLogging.Current.Info($"Motion : Suspicious telemetry data timing detected ({delta:0.0}ms) timing gap > 100ms, applying a soft transition");
                            motionStateTransition.StartTransition(motionData.TimeData, (int)Math.Min(800, 300 + delta));
                            return;
                        }
                    }

                    // Gaps above 50 and up to 100 ms are logged at Info; gaps above 30 and up to
                    // 50 ms at Debug.
                    if (delta > CrashExitDebounceMs)
                    {
                        if ((DateTime.UtcNow - lastSuspiciousshortTime).TotalMilliseconds > 500)
                        {
                            MotionLogging.Current.Info($"Motion : Suspicious telemetry data timing detected ({delta:0.0}ms)");
                            lastSuspiciousshortTime = DateTime.UtcNow;
                        }
                    }
                    else if (delta > 30)
                    {
                        if ((DateTime.UtcNow - lastSuspiciousshortTime).TotalMilliseconds > 500)
                        {
                            MotionLogging.Current.Debug($"Motion : Suspicious telemetry data timing detected ({delta:0.0}ms)");
                            lastSuspiciousshortTime = DateTime.UtcNow;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays the crash sound only when the profile enables it; the audio plugin lookup may
        /// yield null, in which case nothing plays.
        /// </summary>
        private static void CrashAudioFeedback(MotionDevice motionDevice)
        {
            if (motionDevice.CurrentProfile.Settings.CrashDetectionSound)
            {
                PluginManager.Instance.GetPlugin<IAudioPlayPlugin>()?.Play("Sounds\\Motion-CrashFilter.mp3");
            }
        }

        /// <summary>
        /// Overwrites the running settings' gains and global smoothing with values ramped from the
        /// profile's configured ones.
        /// </summary>
        private ProfileSettings GetProfileRunningSettings(ITimeData timeData, MotionEffectsProfile profile)
        {
            ProfileSettings profileSettings = profile.GetRunningSettings();

            // Transition for each gain
            RetrieveGains(timeData, profileSettings, profile.ProfileSettings.CategoryGains, MotionTarget.Primary);
            RetrieveGains(timeData, profileSettings, profile.ProfileSettings.SecondaryCategoryGains, MotionTarget.Secondary);

            profileSettings.GlobalSmoothing = this.smoothingGain.GetValue(timeData, profile.ProfileSettings.GlobalSmoothing);

            return profileSettings;
        }

        /// <summary>
        /// For each category in source, ramps towards the configured gain using the transition
        /// keyed by (category, target), creating it with the same 25 used for smoothingGain on
        /// first sight.
        /// </summary>
        private void RetrieveGains(
            ITimeData timeData, 
            ProfileSettings profileSettings, 
            Dictionary<MotionCategory, CategoryGain> source, 
            MotionTarget target)
        {
            foreach (KeyValuePair<MotionCategory, CategoryGain> category in source)
            {
                if (!gains.TryGetValue((category.Key, target), out SimpleDoubleTransition sdt))
                {
                    sdt = new SimpleDoubleTransition(25);
                    gains[(category.Key, target)] = sdt;
                }

                profileSettings.GetGain(category.Key, target).Gain = sdt.GetValue(timeData, category.Value.Gain);
            }
        }

        /// <summary>
        /// Haptic and belt tensioner effects use their primary category gain alone; any other
        /// effect multiplies its category gain for its target by the primary MotionGlobal gain,
        /// e.g. 0.8 × 0.5 = 0.4.
        /// </summary>
        private double GetGain(IMotionEffect effect, ProfileSettings profileSettings)
        {
            switch (effect.MotionCategory)
            {
                case MotionCategory.Haptic:
                    return profileSettings.GetGainValue(effect.MotionCategory, MotionTarget.Primary);
                case MotionCategory.BeltTensioner:
                    return profileSettings.GetGainValue(effect.MotionCategory, MotionTarget.Primary);
            }

            return profileSettings.GetGainValue(effect.MotionCategory, effect.MotionTarget) * profileSettings.GetGainValue(MotionCategory.MotionGlobal, MotionTarget.Primary);
        }

        /// <summary>
        /// Euclidean distance over the first three elements; both arrays need at least three.
        /// </summary>
        public static double Distance(float[] a, float[] b) => Sqrt(Pow(b[0] - a[0], 2) + Pow(b[1] - a[1], 2) + Pow(b[2] - a[2], 2));

        /// <summary>
        /// Only sets the flag; the protection starts during the next Process call via SafetyChecks.
        /// </summary>
        internal void TriggerCrashProtection()
        {
            ExternalCrashTrigger = true;
        }

        /// <summary>
        /// Always returns 0.
        /// </summary>
        public double GetShakeScore() => 0;

        /// <summary>
        /// Forwards the UI refresh to the crash and switch transitions.
        /// </summary>
        internal void UpdateUIData()
        {
            crashStateTransition.UpdateUIData();
            switchEffectResultTransition.UpdateUIData();
        }

        /// <summary>
        /// Only sets the flag; the next Process resets the profile states and starts a soft
        /// transition.
        /// </summary>
        internal void TriggerSessionRestart()
        {
            SessionRestart = true;
        }
    }
}
