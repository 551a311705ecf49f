/*
 * Estimates the velocity of every motion axis from successive motion state samples, smoothed by an
 * exponential filter whose time constant is set at construction or through SetTimeConstant. Update
 * must be called each frame with the current state and timing. It divides each axis's position
 * change by the frame time and blends the result into the stored velocity. Angular axes are
 * wrapped to the range -180 to 180, so a crossing of that boundary counts as a small step. When
 * updates pause for more than 200 ms or a frame lasts more than 0.2 s, the history is reset to the
 * current positions with zero velocity, and GetVelocity returns 0 under the same test.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Models
{
    public class MotionStateVelocityEstimator
    {
        private const double StaleTimeoutMs = 200;
        private const double MaxDeltaThresholdSec = 0.2;

        private readonly Dictionary<MotionAxis, AxisState> _axes = new Dictionary<MotionAxis, AxisState>();
        private double _timeConstant;
        /// <summary>
        /// This starts at 0, so the first Update whose TimeMs exceeds 200 is treated as stale and
        /// only seeds positions.
        /// </summary>
        private double _lastUpdateTimeMs;

        private struct AxisState
        {
            public double LastPosition;
            public double SmoothedVelocity;
        }

        public MotionStateVelocityEstimator(double timeConstant = 0.1)
        {
            SetTimeConstant(timeConstant);
        }

        public void SetTimeConstant(double timeConstant)
        {
            // The lower bound keeps the exponent below finite.
            _timeConstant = Math.Max(0.0001, timeConstant);
        }

        public void Update(IMotionState currentState, ITimeData timeData)
        {
            if (IsStale(timeData))
            {
                ResetVelocities(currentState);
                _lastUpdateTimeMs = timeData.TimeMs;
                return;
            }

            double dtSec = timeData.DtSeconds;
            // A frame time of zero or less is skipped without updating the timestamp, so a long
            // run of such frames makes the next call stale.
            if (dtSec <= 0)
                return;

            _lastUpdateTimeMs = timeData.TimeMs;

            // With a frame time of 0.016 and a time constant of 0.1, alpha = 1 - e^-0.16 ≈ 0.148.
            // A frame equal to the time constant gives about 0.632.
            double alpha = 1.0 - Math.Exp(-dtSec / _timeConstant);

            foreach (var kvp in currentState.GetAllAxis())
            {
                MotionAxis axis = kvp.Key;
                double currentPos = kvp.Value;

                if (IsAngularAxis(axis))
                    currentPos = Normalize180(currentPos);

                AxisState state;
                if (!_axes.TryGetValue(axis, out state))
                {
                    // An axis seen for the first time gets a zero position change, so its velocity
                    // starts at 0.
                    state = new AxisState { LastPosition = currentPos, SmoothedVelocity = 0 };
                }

                if (IsAngularAxis(axis))
                    state.LastPosition = Normalize180(state.LastPosition);

                double delta;
                if (IsAngularAxis(axis))
                {
                    // Going from 170 to -170 gives -340 + 360 = 20, a 20 degree step instead of
                    // -340.
                    delta = ShortestAngularDelta(currentPos, state.LastPosition);
                }
                else
                {
                    delta = currentPos - state.LastPosition;
                }

                double rawVelocity = delta / dtSec;

                state.SmoothedVelocity += alpha * (rawVelocity - state.SmoothedVelocity);
                state.LastPosition = currentPos;
                // AxisState is a struct, so the changed copy must be stored back.
                _axes[axis] = state;
            }
        }

        public double GetVelocity(MotionAxis axis, ITimeData timeData)
        {
            // Staleness is measured against the time passed in here, so velocities read 0 whenever
            // Update has not run recently.
            if (IsStale(timeData))
                return 0.0;

            AxisState state;
            if (!_axes.TryGetValue(axis, out state))
                return 0.0;

            return state.SmoothedVelocity;
        }

        private bool IsStale(ITimeData timeData)
        {
            if ((timeData.TimeMs - _lastUpdateTimeMs) > StaleTimeoutMs)
                return true;
            if (timeData.DtSeconds > MaxDeltaThresholdSec)
                return true;
            return false;
        }

        /// <summary>
        /// Only axes present in the given state are overwritten; other stored entries keep their
        /// old values.
        /// </summary>
        public void ResetVelocities(IMotionState currentState)
        {
            foreach (var kvp in currentState.GetAllAxis())
            {
                MotionAxis axis = kvp.Key;
                double currentPos = kvp.Value;
                if (IsAngularAxis(axis))
                    currentPos = Normalize180(currentPos);

                _axes[axis] = new AxisState { LastPosition = currentPos, SmoothedVelocity = 0 };
            }
        }

        private static double Normalize180(double value)
        {
            // The remainder keeps the sign of the input, so 350 becomes -10, -190 becomes 170, and
            // 540 becomes 180.
            value %= 360.0;
            if (value > 180.0) value -= 360.0;
            else if (value < -180.0) value += 360.0;
            return value;
        }

        private static double ShortestAngularDelta(double currentNormDeg, double previousNormDeg)
        {
            double delta = currentNormDeg - previousNormDeg;
            if (delta > 180.0) delta -= 360.0;
            else if (delta < -180.0) delta += 360.0;
            return delta;
        }

        private bool IsAngularAxis(MotionAxis axis) => MotionAxisExtensions.IsAngularAxis(axis);
    }
}
