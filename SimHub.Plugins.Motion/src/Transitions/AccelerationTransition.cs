/*
 * Blends the surge, heave and sway accelerations and the pitch orientation of a motion input
 * snapshot from the frozen snapshot toward the new one. Every other field is taken from the new
 * snapshot unchanged.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Transitions
{
    internal class AccelerationTransition : StateTransitionBase<MotionInputDataSnapshot>
    {
        public AccelerationTransition() : base(new MotionInputDataSnapshot(new MotionInputData(), new TimeData(), new TimeData(), false))
        {
        }

        protected override MotionInputDataSnapshot Mix(MotionInputDataSnapshot newState, MotionInputDataSnapshot frozenState, double transitionPosition, ITimeData timeData, MotionInputDataSnapshot lastMixResult)
        {
            // Starts from a shallow copy of the new snapshot, so the fields that are not blended
            // follow the new input.
            var mix = newState.ShallowCopy();
            // Linear blend: at position 0.25, with new 4 and frozen 0, the result is 1.
            mix.AccelerationSurge = (float)(newState.AccelerationSurge * transitionPosition + frozenState.AccelerationSurge * (1 - transitionPosition));
            mix.AccelerationHeave = (float)(newState.AccelerationHeave * transitionPosition + frozenState.AccelerationHeave * (1 - transitionPosition));
            mix.AccelerationSway = (float)(newState.AccelerationSway * transitionPosition + frozenState.AccelerationSway * (1 - transitionPosition));
            mix.OrientationPitchDegrees = (float)(newState.OrientationPitchDegrees * transitionPosition + frozenState.OrientationPitchDegrees * (1 - transitionPosition));
            return mix;
        }
    }
}
