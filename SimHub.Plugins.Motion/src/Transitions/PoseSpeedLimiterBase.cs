/*
 * Caps how far a pose may move in one frame along a fixed set of axes. Their deltas are treated as
 * one vector, so the direction is kept while the length is reduced. The last output state is kept,
 * and each call measures from it; the first call passes through unchanged. Subclasses choose the
 * axes and react to the hit event.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using SimHub.Plugins.Motion.Geometry.Common;
using System;
using System.Linq;

namespace SimHub.Plugins.Motion.Transitions
{
    public abstract class PoseSpeedLimiterBase
    {
        /// <summary>
        /// Motion state from the previous frame.
        /// Used as a reference to apply delta-based speed limiting.
        /// </summary>
        private Models.MotionState lastMotionState;

        /// <summary>
        /// Internal buffer used for efficient delta calculation between motion states.
        /// </summary>
        private readonly double[] _motionVectorBuffer; // reused buffer

        /// <summary>
        /// Axes checked together; the delta buffer has one slot per axis, in the same order.
        /// </summary>
        private readonly Models.MotionAxis[] motionAxes;

        protected PoseSpeedLimiterBase(Models.MotionAxis[] motionAxes)
        {
            this.motionAxes = motionAxes;
            this._motionVectorBuffer = new double[motionAxes.Length];
        }

        public IMotionState TruncateDisplacementsSpeed(
                        IMotionState state,
                        ITimeData timeData,
                        double maxSpeedPerSecond,
                        GeometryLimitHitsCounter geometryLimitHitsCounter)
        {
            // Per-frame budget: for example, 200 per second with a clamped dt of 0.01 s gives 2.
            var maxDeltaPerSecond = maxSpeedPerSecond * timeData.ClampedDtSeconds;

            if (lastMotionState == null)
            {
                lastMotionState = new Models.MotionState(state);
                return state;
            }

            double squareDistance = 0;

            // Compute displacement vector
            for (int i = 0; i < motionAxes.Length; i++)
            {
                // Delta from the last output state, kept for the scaling loop.
                _motionVectorBuffer[i] = state.GetAxis(motionAxes[i]) - lastMotionState.GetAxis(motionAxes[i]);
                squareDistance += _motionVectorBuffer[i] * _motionVectorBuffer[i];
            }

            // Euclidean length across the axes: deltas of 3 and 4 give 5.
            var distance = Math.Sqrt(squareDistance);

            if (distance > 0)
            {
                var allowed = AxisLimitingHelper.ScaleWithRange(0.05, maxDeltaPerSecond, distance);

                if (distance > allowed)
                {
                    // Scaling every delta by the same factor keeps the direction: distance 5 with
                    // 2 allowed gives scale 0.4, so deltas 3 and 4 become 1.2 and 1.6.
                    var scale = allowed / distance;
                    var newState = new Models.MotionState(state);

                    for (int i = 0; i < motionAxes.Length; i++)
                    {
                        var motionAxis = motionAxes[i];
                        var prevVal = lastMotionState.GetAxis(motionAxis);

                        // Write scaled delta directly
                        newState.SetAxis(motionAxis, prevVal + _motionVectorBuffer[i] * scale);
                    }

                    // Update last state
                    lastMotionState.CopyFrom(newState);

                    // Notify
                    OnHitEvent?.Invoke(timeData, geometryLimitHitsCounter);

                    // The limited state was stored, so the next frame measures from what was
                    // output, not from the raw input.
                    return newState;
                }
            }

            // No clamp → just copy
            lastMotionState.CopyFrom(state);

            return state;
        }

        public delegate void OnHitDelegate(ITimeData timeData, Geometry.Common.GeometryLimitHitsCounter geometryLimitHitsCounter);
        /// <summary>
        /// Raised once per limited frame with the call's time data and counter, which may be null.
        /// </summary>
        public event OnHitDelegate OnHitEvent;
    }
}
