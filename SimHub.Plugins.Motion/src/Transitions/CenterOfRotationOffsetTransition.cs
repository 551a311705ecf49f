/*
 * Smooths changes of the center-of-rotation offsets. Each call reads the effective front, right
 * and top offsets. When any of them differs from the last recorded target, a 2000 ms transition
 * deferred by 50 ms starts, and the base class blends linearly from the last output to the new
 * offsets.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.Common;

namespace SimHub.Plugins.Motion.Transitions
{
    public class CenterOfRotationOffsetTransition : StateTransitionBase<CenterOfRotationOffsetBase>
    {
        /// <summary>
        /// Offsets seen at the last change; null until the first call.
        /// </summary>
        private CenterOfRotationOffsetBase targetState;
        public CenterOfRotationOffsetTransition() : base(new CenterOfRotationOffsetBase())
        {
        }


        public override CenterOfRotationOffsetBase DoTransition(ITimeData data, CenterOfRotationOffsetBase state)
        {
            // Copies the effective values into the plain offset fields that Mix reads.
            var newState = new CenterOfRotationOffsetBase()
            {
                CenterOfRotationFrontOffset = state.GetEffectiveCenterOfRotationFrontOffset(),
                CenterOfRotationRightOffset = state.GetEffectiveCenterOfRotationRightOffset(),
                CenterOfRotationTopOffset = state.GetEffectiveCenterOfRotationTopOffset(),
            };

            // The first call only records the target, so the offset applies at once with no
            // transition.
            if(targetState == null)
            {
                targetState = newState;
            }
            else if (targetState.GetEffectiveCenterOfRotationFrontOffset() != newState.GetEffectiveCenterOfRotationFrontOffset())
            {
                // One changed axis is enough; a change on several axes still starts a single
                // transition, because only one branch runs.
                StartTransition(data, 2000, 50);
                targetState = newState;
            }
            else if (targetState.GetEffectiveCenterOfRotationRightOffset() != newState.GetEffectiveCenterOfRotationRightOffset())
            {
                StartTransition(data, 2000, 50);
                targetState = newState;
            }
            else if (targetState.GetEffectiveCenterOfRotationTopOffset() != newState.GetEffectiveCenterOfRotationTopOffset())
            {
                StartTransition(data, 2000, 50);
                targetState = newState;
            }

            // Unchanged offsets still pass through the base, so a running transition keeps
            // advancing.
            return base.DoTransition(data, newState);
        }

        protected override CenterOfRotationOffsetBase Mix(CenterOfRotationOffsetBase newState, CenterOfRotationOffsetBase frozenState, double transitionPosition, ITimeData timeData, CenterOfRotationOffsetBase lastMixResult)
        {
            var res = new CenterOfRotationOffsetBase()
            {
                CenterOfRotationFrontOffset = newState.CenterOfRotationFrontOffset * transitionPosition + frozenState.CenterOfRotationFrontOffset * (1 - transitionPosition),
                CenterOfRotationRightOffset = newState.CenterOfRotationRightOffset * transitionPosition + frozenState.CenterOfRotationRightOffset * (1 - transitionPosition),
                CenterOfRotationTopOffset = newState.CenterOfRotationTopOffset * transitionPosition + frozenState.CenterOfRotationTopOffset * (1 - transitionPosition),
            };
            return res;
        }
    }
}
