/*
 * Blends the belt surge, heave and sway accelerations of a motion input snapshot from the frozen
 * snapshot to the new one, keeping all other fields from the new snapshot.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Transitions
{
    internal class BeltAccelerationTransition : StateTransitionBase<MotionInputDataSnapshot>
    {
        public BeltAccelerationTransition() : base(new MotionInputDataSnapshot(new MotionInputData(), new TimeData(), new TimeData(), false))
        {
        }

        protected override MotionInputDataSnapshot Mix(MotionInputDataSnapshot newState, MotionInputDataSnapshot frozenState, double transitionPosition, ITimeData timeData, MotionInputDataSnapshot lastMixResult)
        {
            var mix = newState.ShallowCopy();
            // Each axis is new × position + frozen × (1 - position); at 0.5, new 2 and frozen -2
            // give 0.
            mix.BeltAccelerationSurge = (float)(newState.BeltAccelerationSurge * transitionPosition + frozenState.BeltAccelerationSurge * (1 - transitionPosition));
            mix.BeltAccelerationHeave = (float)(newState.BeltAccelerationHeave * transitionPosition + frozenState.BeltAccelerationHeave * (1 - transitionPosition));
            mix.BeltAccelerationSway = (float)(newState.BeltAccelerationSway * transitionPosition + frozenState.BeltAccelerationSway * (1 - transitionPosition));
            return mix;
        }
    }
}
