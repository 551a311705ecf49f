/*
 * A transition over IMotionState that starts from a fresh MotionState and, at each step, blends
 * the new state with the frozen one through IMotionState.Mix.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Transitions
{
    public class MotionStateTransition : StateTransitionBase<IMotionState>
    {
        public MotionStateTransition()
            : base(new MotionState())
        {
        }

        protected override IMotionState Mix(IMotionState newState, IMotionState frozenState, double transitionPosition, ITimeData timeData, IMotionState lastMixResult)
        {
            // The factor runs opposite to the position: it is 1 at position 0, 0.25 at 0.75 and 0
            // at the end.
            return newState.Mix(1 - transitionPosition, frozenState);
        }


        public override void StartTransition(ITimeData data, double durationMs, double deferredMs = 0, double initialMerginFactor = 0, bool canBeOverridden = true)
        {
            base.StartTransition(data, durationMs, deferredMs, initialMerginFactor, canBeOverridden);
        }
    }
}
