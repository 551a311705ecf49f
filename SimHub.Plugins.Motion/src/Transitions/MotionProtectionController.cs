using System;
using System.Collections.Generic;
using System.Linq;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Models;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Transitions
{
    // ─────────────────────────────────────────────────────────────────────
    // MotionProtectionController
    // ─────────────────────────────────────────────────────────────────────
    // Once protection is triggered, each protected axis moves toward the
    // live input with bounded speed and acceleration. When the output has
    // converged to within ExitThreshold of the live input, an eased blend
    // back to live begins.
    //
    // All per-axis parameters live in `_configs` keyed by
    // (UnitKind, MotionKind). MotionKind is Finite unless Yaw is
    // configured as a continuous axis (IsContinousYaw).

    public class MotionProtectionController
    {
        public List<AxisProtectionStateUI> GetDebugStates()
        {
            var states = new List<AxisProtectionStateUI>();
            foreach (var axis in MotionAxisExtensions.GetAllAxes())
            {
                if (_state.TryGetValue(axis, out var state) && state != null)
                {
                    states.Add(new AxisProtectionStateUI
                    {
                        MotionAxis = axis,
                        Current = state.Current,
                        Velocity = state.Velocity,
                        Phase = state.Phase,
                        ProtectionTimer = state.ProtectionTimer,
                        RecoveryTimer = state.RecoveryTimer,
                        ExitTimer = state.ExitTimer,
                        LiveAccumulator = state.LiveAccumulator
                    });
                }
            }
            return states;
        }
        public double Progress => _lastProgress;
        /// <summary>
        /// Axes that are exiting still count as Protected until the blend completes.
        /// </summary>
        public bool Active => _state.Any(x => x.Value.Phase == AxisProtectionPhase.Protected);
        private double _lastProgress = 1.0;
        private Dictionary<MotionAxis, AxisProtectionState> _state = new Dictionary<MotionAxis, AxisProtectionState>();
        private readonly Dictionary<(UnitKind unit, MotionKind motion), ProtectionConfig> _configs = new Dictionary<(UnitKind, MotionKind), ProtectionConfig>();
        public double MinimumProtectionDurationSec { get; set; } = 0.2;
        public double SpeedMultiplier { get; set; } = 1.0;
        /// <summary>
        /// User speed scaling is clamped to 0.1 to 3.0 so that a zero or extreme value cannot stop
        /// or run away the motion.
        /// </summary>
        private double EffectiveSpeedMultiplier => SpeedMultiplier.Clamp(0.1, 3.0);
        public double VelocityTimeConstant { get; }

        public Func<MotionAxis, bool> IsProtectable { get; }

        public bool IsContinousYaw { get; set; } = false;
        public bool IsContinousExtraYaw { get; set; } = false;
        public MotionProtectionController(bool allowLogging = false,
            double velocityTimeConstant = 0.1, Func<MotionAxis, bool> isProtectable = null)
        {
            _velocityEstimator = new MotionStateVelocityEstimator(velocityTimeConstant);
            SetConfigs(_configs);
            IsProtectable = isProtectable;
            ResetAxisStates();
            VelocityTimeConstant = velocityTimeConstant;
        }
        private ProtectionConfig ContinousYawConfig;
        private MotionStateVelocityEstimator _velocityEstimator;

        private void ResetAxisStates()
        {
            var next = new Dictionary<MotionAxis, AxisProtectionState>();

            foreach (var axis in MotionAxisExtensions.GetAllAxes())
            {
                // An injected predicate overrides the axis default. The protected set is fixed
                // here, and axes without state always pass live through.
                bool isProtectable = IsProtectable?.Invoke(axis) ?? axis.IncludeInCrashProtection();
                if (isProtectable)
                    next[axis] = new AxisProtectionState();
            }

            _state = next;
        }

        /// <summary>
        /// Reset the per-axis states, the last output, the progress and
        /// the velocity estimator.
        /// </summary>
        public void Reset()
        {
            ResetAxisStates();
            _lastOutputState = null;
            _lastProgress = 1.0;
            _velocityEstimator = new MotionStateVelocityEstimator(VelocityTimeConstant);
        }
        private void SetConfigs(Dictionary<(UnitKind unit, MotionKind motion), ProtectionConfig> configs)
        {
            configs[(UnitKind.Degrees, MotionKind.Finite)] = new ProtectionConfig
            {
                MaxSpeedPerSec = 30.0,
                MaxAccelPerSec2 = 60.0,
                ExitThreshold = 0.25
            };
            configs[(UnitKind.Millimeters, MotionKind.Finite)] = new ProtectionConfig
            {
                MaxSpeedPerSec = 200.0,
                MaxAccelPerSec2 = 400.0,
                ExitThreshold = 0.75
            };
            configs[(UnitKind.Percent, MotionKind.Finite)] = new ProtectionConfig
            {
                MaxSpeedPerSec = 150.0,
                MaxAccelPerSec2 = 300.0,
                ExitThreshold = 0.10
            };
            configs[(UnitKind.Degrees, MotionKind.Unbounded)] = new ProtectionConfig
            {
                MaxSpeedPerSec = 80.0,
                MaxAccelPerSec2 = 160.0,
                ExitThreshold = 0.25
            };
        }

        /// <summary>
        /// Enter protection on all protectable axes, starting from the
        /// last output state.
        /// </summary>
        public void TriggerProtection(ITimeData time)
        {
            TriggerProtection(time, null, 0);
        }

        public void TriggerProtection(ITimeData time, double forcedStallDurationMs = 0.0)
        {
            TriggerProtection(time, null, forcedStallDurationMs);
        }
        public void TriggerProtection(ITimeData time, MotionAxis motionAxis)
        {
            TriggerProtection(time, motionAxis, 0);
        }

        /// <summary>
        /// Enter protection starting from the last output state. Only
        /// axes that are unprotected or already exiting get Velocity set
        /// from the estimated velocity (limited to the max speed); axes
        /// still in Protected preserve theirs.
        /// When forcedStallDurationMs is greater than zero, position is
        /// held frozen for that many milliseconds first.
        /// </summary>
        public void TriggerProtection(ITimeData time, MotionAxis? motionAxis, double forcedStallDurationMs)
        {
            // Before the first Update there is no output yet, so every axis starts from a default
            // MotionState.
            var state = _lastOutputState ?? new MotionState();
            // A negative stall duration is treated as no stall. The value is converted from ms to
            // seconds.
            double stallSec = Math.Max(0.0, forcedStallDurationMs) * 0.001;
            foreach (var axis in MotionAxisExtensions.GetAllAxes())
            {
                if (!_state.ContainsKey(axis))
                    continue;
                if (motionAxis.HasValue && motionAxis.Value != axis)
                    continue;

                var axisState = _state[axis];
                var config = GetConfig(axis);
                axisState.Current = state.GetAxis(axis);
                // Axes already mid-protection keep their current velocity, so a retrigger does not
                // add a jump. Axes entering fresh, or re-entering from the exit blend, inherit the
                // measured output velocity, limited to the scaled max speed so the first frame
                // stays within limits.
                if (axisState.Phase == AxisProtectionPhase.Unprotected || axisState.ExitTimer > 0.0)
                    axisState.Velocity = _velocityEstimator.GetVelocity(axis, time)
                        .MinAbs(config.MaxSpeedPerSec * EffectiveSpeedMultiplier);
                axisState.RecoveryTimer = 0.0;
                axisState.Phase = AxisProtectionPhase.Protected;
                // This clears the involvement flag for the new episode. The Update loop sets it
                // again once the output diverges from live.
                axisState.EverProtected = false;
                axisState.ExitTimer = 0.0;
                axisState.ProtectionTimer = 0.0;
                if (stallSec > 0.0)
                {
                    // Overlapping stall requests keep the longer remaining time rather than adding
                    // together. StallTotalSec records the longest stall seen.
                    axisState.StallRemaining = Math.Max(axisState.StallRemaining, stallSec);
                    axisState.StallTotalSec = Math.Max(axisState.StallTotalSec, axisState.StallRemaining);
                }
            }
        }
        private ProtectionConfig GetConfig(MotionAxis axis)
        {
            // Continuous Yaw uses the Unbounded config, with its faster limits. The lookup throws
            // if a unit kind has no entry.
            if (axis == MotionAxis.YawDegrees && IsContinousYaw)
            {
                return _configs[(axis.GetUnitKind(), MotionKind.Unbounded)];
            }
            return _configs[(axis.GetUnitKind(), MotionKind.Finite)];
        }

        public bool AlwaysUseStaticSpeeds { get; set; } = false;

        public IMotionState Update(
            IMotionState live,
            ITimeData time)
        {
            int activeCount = 0;
            double dtSec = time.ClampedDtSeconds;
            // A zero or negative timestep would break the rate limits, so live is passed through
            // and no state changes.
            if (dtSec <= 0)
                return live;
            var behind = new MotionState(live);
            foreach (var entry in live.GetAllAxis())
            {
                var axis = entry.Key;
                var liveValue = entry.Value;
                var group = axis.GetCrashBudgetGroup();
                // Apply continuous-axis normalisation first so downstream
                // frozen/clamp math always operates in canonical units.
                if (IsContinous(axis))
                {
                    liveValue = GeometryHelpers.NormalizeAngleTo180(liveValue);
                }

                if (!_state.ContainsKey(axis))
                {
                    behind.SetAxis(axis, liveValue);
                    continue;
                }

                var axisState = _state[axis];
                var config = GetConfig(axis);
                if (axisState.Phase == AxisProtectionPhase.Unprotected)
                {
                    // Current tracks live while the axis is unprotected, so a later trigger can
                    // start from where the output was.
                    axisState.Current = liveValue;
                    behind.SetAxis(axis, IsContinous(axis)
                        ? GeometryHelpers.NormalizeAngleTo180(liveValue)
                        : liveValue);
                    continue;
                }

                activeCount++;
                axisState.ProtectionTimer += dtSec;
                // ── Forced stall: frozen position ──
                if (axisState.StallRemaining > 0.0)
                {
                    // The stall countdown is clamped at zero so that the next frame resumes the
                    // approach.
                    axisState.StallRemaining -= dtSec;
                    if (axisState.StallRemaining < 0.0) axisState.StallRemaining = 0.0;
                    axisState.Velocity = 0.0;
                    axisState.RecoveryTimer = 0.0;
                    behind.SetAxis(axis, IsContinous(axis)
                        ? GeometryHelpers.NormalizeAngleTo180(axisState.Current)
                        : axisState.Current);
                    continue;
                }

                // RecoveryTimer counts only time spent moving. A forced stall resets it every
                // frame.
                axisState.RecoveryTimer += dtSec;
                // Apply the speed multiplier.
                double mult = EffectiveSpeedMultiplier;
                double maxSpeed = config.MaxSpeedPerSec * mult;
                double maxAccel = config.MaxAccelPerSec2 * mult;
                bool exiting = axisState.ExitTimer > 0.0;
                // Exit is only considered after MinimumProtectionDurationSec, so a trigger whose
                // output is already near live still holds for that long.
                if (!exiting && axisState.Phase == AxisProtectionPhase.Protected && axisState.ProtectionTimer >= MinimumProtectionDurationSec)
                {
                    if (Math.Abs(IsContinous(axis)
                        ? GeometryHelpers.ShortestAngularDelta(liveValue, axisState.Current)
                        : (liveValue - axisState.Current)) <= config.ExitThreshold)
                    {
                        // Seeding ExitTimer with the current dt makes the exit check true from
                        // this frame onward. Otherwise a zero timer would read as not exiting.
                        axisState.ExitTimer = dtSec;
                        if (IsContinous(axis))
                        {
                            // Seed the unwrapped accumulator from the current
                            // wrapped input so subsequent deltas are continuous.
                            double liveWrappedSeed = GeometryHelpers.NormalizeAngleTo180(liveValue);
                            axisState.LastLiveWrapped = liveWrappedSeed;
                            axisState.LiveAccumulator = UnwrapToReference(liveWrappedSeed, axisState.Current);
                            liveValue = axisState.LiveAccumulator;
                        }
                        exiting = true;
                    }
                }
                else if (exiting)
                {
                    axisState.ExitTimer += dtSec;
                    if (IsContinous(axis))
                    {
                        // liveValue is wrapped onto [-180, 180). To keep the
                        // exit ramp continuous across the discontinuity, advance
                        // the unwrapped accumulator by the shortest wrapped
                        // delta and use it as the target.
                        axisState.LiveAccumulator +=
                            GeometryHelpers.ShortestAngularDelta(liveValue, axisState.LastLiveWrapped);
                        axisState.LastLiveWrapped = liveValue;
                        liveValue = axisState.LiveAccumulator;
                    }
                }
                // ── Speed- and acceleration-limited approach toward live ──
                // When exiting, target live input directly so the slow
                // phase tracks it.
                double dist = (!exiting && IsContinous(axis))
                    ? GeometryHelpers.ShortestAngularDelta(liveValue, axisState.Current)
                    : (liveValue - axisState.Current);
                double signDist = Math.Sign(dist);
                // Braking distance at constant deceleration, v²/(2a). Example: for a degrees axis
                // at multiplier 1 with 30 deg/s current speed and 60 deg/s² max accel, the axis
                // needs 900/120 = 7.5 deg to stop.
                double brakeDist = (axisState.Velocity * axisState.Velocity) / (2.0 * maxAccel);
                double desiredSpeed;
                if (Math.Abs(dist) > brakeDist)
                {
                    desiredSpeed = maxSpeed;
                }
                else
                {
                    // Inside the braking distance, target the speed from which the axis can still
                    // stop within the distance left, sqrt(2ad), capped at the max speed.
                    double achievable = Math.Sqrt(2.0 * maxAccel * Math.Abs(dist));
                    desiredSpeed = Math.Min(maxSpeed, achievable);
                }
                double desiredVel = signDist * desiredSpeed;
                // Bleed the target velocity toward zero as we approach
                // the exit threshold so the final glide-in lands cleanly
                // without overshoot or oscillation.
                double exitProximity = Math.Abs(dist) / config.ExitThreshold;
                if (exitProximity < 1.0)
                {
                    desiredVel *= exitProximity * exitProximity; // eased-in fade
                }
                // This is the largest velocity change allowed this frame, which keeps acceleration
                // within maxAccel. Example: 60 deg/s² over a 0.02 s frame gives at most a 1.2
                // deg/s change.
                double maxJerk = maxAccel * dtSec;
                double delta = (desiredVel - axisState.Velocity).Clamp(-maxJerk, maxJerk);
                axisState.Velocity += delta;
                double nextCurrent = axisState.Current + axisState.Velocity * dtSec;
                axisState.Current = nextCurrent;
                // ── Eased handoff: blend from protected tracking back to live ──
                double normalised = (axisState.ExitTimer / 0.5).Clamp(0.0, 1.0);
                double blend = TransitionHelpers.EaseInOut(normalised, 0, 1);
                // ExitProtection runs before the blended value is written, so the final frame
                // still outputs the fully blended (live) value. From the next frame the axis
                // follows live directly.
                if (blend >= 1.0)
                {
                    ExitProtection(axisState);
                }
                // Blend position by lerping from axisState.Current toward the
                // live input. In exit mode the target has already been
                // advanced via LiveAccumulator (continuous forward motion),
                // so the next step is just blended with axisState.Current
                // for position only.
                double blended = axisState.Current;
                if (IsContinous(axis))
                {
                    // While exiting, liveValue has already been replaced by the unwrapped
                    // accumulator, so a plain difference is continuous. Taking the wrapped delta
                    // here would snap across ±180.
                    double blendDist = exiting
                        ? (liveValue - axisState.Current)  // already remapped above
                        : GeometryHelpers.ShortestAngularDelta(liveValue, axisState.Current);
                    // EverProtected is set only once the output actually differs from live. Axes
                    // that were triggered but never diverged are left out of Progress.
                    if (blendDist != 0) axisState.EverProtected = true;
                    blended += blendDist * blend;
                }
                else
                {
                    if (axisState.Current != liveValue) axisState.EverProtected = true;
                    blended = axisState.Current * (1.0 - blend) + liveValue * blend;
                }
                behind.SetAxis(axis, IsContinous(axis)
                    ? GeometryHelpers.NormalizeAngleTo180(blended)
                    : blended);

            }


            // The estimator is fed the protected output, not live, so a retrigger measures the
            // velocity actually sent to the rig.
            _velocityEstimator.Update(behind, time);

            _lastOutputState = behind;
            _lastProgress = ComputeProgress();
            return behind;
        }

        private void ExitProtection(AxisProtectionState axisState)
        {
            axisState.LastProtectionDuration = axisState.ProtectionTimer;
            axisState.ProtectionTimer = 0;
            axisState.Velocity = 0;
            axisState.ExitTimer = 0;
            axisState.LastLiveWrapped = 0;
            axisState.Phase = AxisProtectionPhase.Unprotected;
        }
        private double ComputeProgress()
        {
            // Progress reports protection across the axes that have
            // actually been involved in the current episode.
            var involved = _state.Values
                .Where(s => s.EverProtected)
                .ToList();

            // With no involved axes, the controller reports fully recovered.
            if (involved.Count == 0)
                return 1.0;

            double sum = 0.0;
            foreach (var s in involved)
            {
                if (s.Phase == AxisProtectionPhase.Unprotected)
                    sum += 1.0;
                else
                {
                    double normalised = (s.ExitTimer / 0.5).Clamp(0.0, 1.0);
                    double blend = TransitionHelpers.EaseInOut(normalised, 0, 1);
                    sum += blend;
                }
            }
            // Progress is reported in [0.25, 1.0], so any involved axis shows at least 25%.
            // Example: two involved axes, one unprotected and one halfway eased (0.5), give 0.25 +
            // 0.75 × 0.75 = 0.8125.
            return 0.25 + (sum / involved.Count) * 0.75;
        }


        private IMotionState _lastOutputState = null;
        // ─────────────────────────────────────────────────────────────────
        // Helpers
        // ─────────────────────────────────────────────────────────────────
        private bool IsContinous(MotionAxis axis)
        {
            // Continuous-axis unwrapping only applies to Yaw and only
            // when IsContinousYaw is set. Without that flag Yaw is treated
            // as a regular finite axis.
            return axis == MotionAxis.YawDegrees && IsContinousYaw;
        }

        /// <summary>
        /// Lift a wrapped angle in [-180, 180) onto a continuous numeric
        /// line that is close to the supplied unwrapped reference. Used to
        /// seed LiveAccumulator when the exit ramp starts so the subsequent
        /// per-frame deltas accumulate into a continuous series.
        /// </summary>
        private static double UnwrapToReference(double wrappedAngle, double referenceUnwrapped)
        {
            double referenceWrapped = GeometryHelpers.NormalizeAngleTo180(referenceUnwrapped);
            // The result is offset from the reference by the shortest wrapped delta. Example: with
            // a reference of 350 (wrapped -10) and an angle of 170, the delta is 180 or -180,
            // giving 530 or 170 depending on ShortestAngularDelta's sign convention at exactly
            // 180.
            return referenceUnwrapped + GeometryHelpers.ShortestAngularDelta(wrappedAngle, referenceWrapped);
        }
    }
}
