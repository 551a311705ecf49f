/*
 * Limits how fast pitch and roll may change between calls. The combined pitch-roll distance may
 * grow by at most actuatorsSpikeFilterDegreesPerSecond × ClampedDtSeconds per call, and longer
 * moves are shortened along the same direction. The last output is kept as the starting point for
 * the next call.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Models;
using System;

namespace SimHub.Plugins.Motion.Transitions
{
    internal class AngularTransition
    {
        private MotionState lastMotionState = null;

        public IMotionState TruncateAngularDisplacementsSpeed(IMotionState state, ITimeData timeData, double actuatorsSpikeFilterDegreesPerSecond, GeometryLimitHitsCounter geometryLimitHitsCounter)
        {

            MotionState transitionedState = new MotionState(state);

            // On the first call this compares the state with itself, so the first output is never
            // limited.
            lastMotionState = lastMotionState ?? transitionedState;

            double pitchRollDegreesLimit = actuatorsSpikeFilterDegreesPerSecond * timeData.ClampedDtSeconds;

            double maxTransitionDiff = Math.Sqrt(Math.Pow(Math.Abs(state.PitchDegrees - lastMotionState.PitchDegrees), 2) + Math.Pow(Math.Abs(state.RollDegrees - lastMotionState.RollDegrees), 2));

            // Example: 90 deg/s with dt 0.01 s gives a limit of 0.9. A move from (0, 0) to pitch
            // 3, roll 4 has distance 5 and a factor of about 5.56, so the output is pitch 0.54,
            // roll 0.72. A zero limit holds the last angles whenever anything moved.
            double transitionFactor = maxTransitionDiff / pitchRollDegreesLimit;

            if (maxTransitionDiff > pitchRollDegreesLimit)
            {
                transitionedState.PitchDegrees = lastMotionState.PitchDegrees + (state.PitchDegrees - lastMotionState.PitchDegrees) / transitionFactor;
                transitionedState.RollDegrees = lastMotionState.RollDegrees + (state.RollDegrees - lastMotionState.RollDegrees) / transitionFactor;

                var pitch = Math.Abs(transitionedState.PitchDegrees - lastMotionState.PitchDegrees);
                var roll = Math.Abs(transitionedState.RollDegrees - lastMotionState.RollDegrees);

                // The counter is optional, and a hit is recorded only on calls that were limited.
                geometryLimitHitsCounter?.AddAngularLimiterHit(timeData);
            }

            lastMotionState = new MotionState(transitionedState);

            return transitionedState;
        }
    }
}
