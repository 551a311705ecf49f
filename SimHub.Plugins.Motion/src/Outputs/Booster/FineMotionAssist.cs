using System;
using System.Diagnostics;
using MathNet.Numerics;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.Booster
{
    /// <summary>
    /// Amplifies slow target movements and pulls the output back towards the target so the boost
    /// does not accumulate into a lasting offset.
    /// </summary>
    public class FineMotionAssist
    {
        public double EdgeSafetyMargin { get; set; } = 0.1;
        public double SmallMovementBoost { get; set; } = 3;
        public double MaximumBoostedVelocity { get; set; } = 50;
        public double ReturnSpeedScale { get; set; } = 1.5;
        public double AllowedDriftFactor { get; set; } = 2;
        public double Gain { get; set; } = 1;
        public double MaxDeltaTime { get; set; } = 0.1;
        private Stopwatch _stopwatch = Stopwatch.StartNew();
        public double LastSaturation { get; private set; }

        private double _lastOutput;
        private double _lastRawTarget;
        private bool _initialized;
        /// <summary>
        /// Time between calls comes from the internal stopwatch, so the result depends on call
        /// rate; the first call, a zero interval or a boost of 1 (no boost) just returns
        /// the target and seeds the state.
        /// </summary>
        public double Update(double target)
        {
            double dt = _stopwatch.Elapsed.TotalSeconds;
            _stopwatch.Restart();
            // Caps the interval so a long pause cannot be treated as one huge slow step.
            dt = Math.Min(dt, MaxDeltaTime);

            if (!_initialized || dt <= 0 || SmallMovementBoost == 1)
            {
                _lastOutput = target;
                _lastRawTarget = target;
                _initialized = true;
                LastSaturation = 0;
                return target;
            }

            // 1. VELOCITY CALCULATION
            double rawVelocity = (target - _lastRawTarget) / dt;

            // 2. SMALL MOVEMENT BOOST (Q5 Smootherstep)
            double velocityRatio = (Math.Abs(rawVelocity) / MaximumBoostedVelocity).Clamp(0, 1);
            // Blending factor (0 at max velocity, 1 at stationary)
            double boostBlend = 1.0 - (6 * Math.Pow(velocityRatio, 5) - 15 * Math.Pow(velocityRatio, 4) + 10 * Math.Pow(velocityRatio, 3));

            // Apply the Small Movement Boost curve
            double currentMultiplier = 1.0 + (SmallMovementBoost - 1.0) * boostBlend;
            // With boost 3 and velocity below the maximum, a 0.01 step moves the output by up to
            // 0.03.
            double boostedDelta = rawVelocity * currentMultiplier * dt;

            // 3. PROACTIVE SAFETY SHELL (SMOOTHED)
            double potentialOutput = _lastOutput + boostedDelta;
            // How far the boosted output would sit from the true target.
            double lagError = target - potentialOutput;

            // Calculate service stroke using the pure Gain deadzone concept
            // Adjusting scale factor to account for the actual threshold
            double serviceStroke = MaximumBoostedVelocity * (SmallMovementBoost - 1.0) * 0.005;
            // With the defaults of velocity 500, boost 3 and drift 2: stroke is 500 * 2 * 0.005 =
            // 5 and the threshold is 10. A boost of 1, which would make both zero, returns
            // above.
            double thresholdDistance = serviceStroke * AllowedDriftFactor;

            // Smootherstep damping to prevent "sticky" transition near the edge
            double normalizedLag = Math.Abs(lagError) / thresholdDistance;
            // Smoothstep that scales the boosted step from 1 at zero lag down to 0 once the lag
            // reaches the threshold.
            double safetyScale = 1.0 - (3 * Math.Pow(normalizedLag, 2) - 2 * Math.Pow(normalizedLag, 3));
            safetyScale = safetyScale.Clamp(0, 1);

            boostedDelta *= safetyScale;
            potentialOutput = _lastOutput + boostedDelta;

            // 4. THE "RUBBER BAND" (EXPONENTIAL DECAY)
            // This correction is now proportional to the service stroke and safety scale remains continuous
            double adaptiveSpeed = (serviceStroke / 0.15) * ReturnSpeedScale;

            // Still apply a relative urgency based on the current lag
            double remainingError = target - potentialOutput;
            // Urgency grows with the remaining lag, capped at double speed.
            double normalizedRemainingLag = Math.Abs(remainingError) / thresholdDistance;
            double urgency = Math.Min(1.0 + normalizedRemainingLag, 2.0);

            double dynamicRadius = adaptiveSpeed * urgency;
            // Exponential decay keeps the pull-back fraction between 0 and 1 for any interval;
            // e.g. rate 50 and dt 0.01 give about 0.39.
            double returnFactor = 1.0 - Math.Exp(-dynamicRadius * dt);

            // Final position calculation
            _lastOutput = potentialOutput + (remainingError * returnFactor);
            _lastRawTarget = target;

            // --- SATURATION CALCULATION ---
            double alpha = (currentMultiplier - 1.0); // The boost added on top of the raw movement
            // Saturation reports how much of the intended extra boost was removed by the safety
            // scale: 0 means none, 1 means all.
            double intendedDelta = Math.Abs(alpha * rawVelocity * dt);
            double actualDelta = Math.Abs(boostedDelta) - Math.Abs(rawVelocity * dt);

            // Only calculate saturation if there was an intended boost, otherwise 0.
            LastSaturation = intendedDelta > 0.000001
                ? 1.0 - (actualDelta / intendedDelta).Clamp(0.0, 1.0)
                : 0;

            // The high pass filter concept applied
            double diff = _lastOutput - target;
            // The deviation from the target is scaled by Gain; Gain 0 returns the raw target and
            // Gain 1 the filtered output.
            return target + diff * Gain;
        }


        /// <summary>
        /// Update for a position given as a fraction of the actuator's range: the boost works on the
        /// distance in range units (its velocities are in those units) and the result is a fraction again.
        /// </summary>
        public double UpdateNormalized(double normalizedTarget, double range)
        {
            return Update(normalizedTarget * range) / range;
        }

        public double GetHighPassedComponent(double target)
        {
            // Returns only the difference between the raw target and our smoothed state.
            return target - _lastOutput;
        }

        /// <summary>
        /// After a reset the next Update reinitialises from its target rather than from zero.
        /// </summary>
        public void Reset()
        {
            _initialized = false;
            _lastOutput = 0;
            _lastRawTarget = 0;
            LastSaturation = 0;
        }
    }
}
