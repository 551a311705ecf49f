/*
 * Blends a motion input snapshot from the frozen state to the new one, as new × position + frozen
 * × (1 - position). This covers accelerations, orientation angles, angular velocities and local
 * velocities. Fields not listed here come from the new snapshot.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Transitions
{
    internal class PositionTransition: StateTransitionBase< MotionInputDataSnapshot>
    {
        public PositionTransition() : base(new MotionInputDataSnapshot(new MotionInputData(), new TimeData(), new TimeData(), false))
        {
        }

        protected override MotionInputDataSnapshot Mix(MotionInputDataSnapshot newState, MotionInputDataSnapshot frozenState, double transitionPosition, ITimeData timeData, MotionInputDataSnapshot lastMixResult)
        {
            // The shallow copy of the new snapshot supplies every field not blended below.
            var mix = newState.ShallowCopy();
            // Example: position 0.5, with new 2 and frozen 6, gives 4.
            mix.AccelerationSurge = (float)(newState.AccelerationSurge * transitionPosition + frozenState.AccelerationSurge * (1 - transitionPosition));
            mix.AccelerationHeave = (float)(newState.AccelerationHeave * transitionPosition + frozenState.AccelerationHeave * (1 - transitionPosition));
            mix.AccelerationSway = (float)(newState.AccelerationSway * transitionPosition + frozenState.AccelerationSway * (1 - transitionPosition));
            mix.OrientationPitchDegrees = (float)(newState.OrientationPitchDegrees * transitionPosition + frozenState.OrientationPitchDegrees * (1 - transitionPosition));
            // Angles are blended as plain numbers, so roll going from 170 to -170 passes through 0
            // rather than 180.
            mix.OrientationRollDegrees = (float)(newState.OrientationRollDegrees * transitionPosition + frozenState.OrientationRollDegrees * (1 - transitionPosition));
            mix.OrientationYawDegrees = (float)(newState.OrientationYawDegrees * transitionPosition + frozenState.OrientationYawDegrees * (1 - transitionPosition));
            // Angular velocities use the same weights, so at position 0 they all equal the frozen
            // snapshot's values.
            mix.OrientationPitchVelocityDegreesPerSecond = (float)(newState.OrientationPitchVelocityDegreesPerSecond * transitionPosition + frozenState.OrientationPitchVelocityDegreesPerSecond * (1 - transitionPosition));
            mix.OrientationRollVelocityDegreesPerSecond = (float)(newState.OrientationRollVelocityDegreesPerSecond * transitionPosition + frozenState.OrientationRollVelocityDegreesPerSecond * (1 - transitionPosition));
            mix.OrientationYawVelocityDegreesPerSecond = (float)(newState.OrientationYawVelocityDegreesPerSecond * transitionPosition + frozenState.OrientationYawVelocityDegreesPerSecond * (1 - transitionPosition));
            // Forward, lateral and upward local velocities use the same weights; at position 1
            // they equal the new snapshot's values.
            mix.LocalVelocityForward = (float)(newState.LocalVelocityForward * transitionPosition + frozenState.LocalVelocityForward * (1 - transitionPosition));
            mix.LocalVelocityLateral = (float)(newState.LocalVelocityLateral * transitionPosition + frozenState.LocalVelocityLateral * (1 - transitionPosition));
            mix.LocalVelocityUpward = (float)(newState.LocalVelocityUpward * transitionPosition + frozenState.LocalVelocityUpward * (1 - transitionPosition));
            return mix;
        }
    }
}
