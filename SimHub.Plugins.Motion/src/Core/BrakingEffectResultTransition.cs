/*
 * Applies a braking transition separately to the primary and secondary motion states of a
 * GroupedMotionState, using two BrakingMotionStateTransition instances that are started together
 * and stepped together. Callers start both with StartTransition, then call DoTransition each
 * frame. The combined progress and position report the less advanced of the two sides, and the
 * state context is copied through unchanged.
 */
using System;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Transitions;
using ITimeData = SimHub.Plugins.Motion.Contracts.ITimeData;

namespace SimHub.Plugins.Motion.Core
{
    public class BrakingEffectResultTransition
    {
        BrakingMotionStateTransition primarymotionStateTransition = new BrakingMotionStateTransition();
        BrakingMotionStateTransition secondaryMotionStateTransition = new BrakingMotionStateTransition();
        private bool v;

        public BrakingEffectResultTransition(bool log = true)
        {
            if (!log)
                primarymotionStateTransition = new BrakingMotionStateTransition() { };
        }

        /// <summary>
        /// True while either side is still transitioning, so the group counts as finished only when
        /// both are done.
        /// </summary>
        public bool InTransition => primarymotionStateTransition.InTransition || secondaryMotionStateTransition.InTransition;

        /// <summary>
        /// The minimum reports the less advanced side: progresses of 0.4 and 0.7 give 0.4.
        /// </summary>
        public double TransitionProgress => Math.Min(primarymotionStateTransition.TransitionProgress, secondaryMotionStateTransition.TransitionProgress);
        public double TransitionPosition => Math.Min(primarymotionStateTransition.TransitionPosition, secondaryMotionStateTransition.TransitionPosition);

        public virtual void StartTransition(ITimeData timeData, double durationMs, double deferredMs = 0.0, double initialMerginFactor = 0.0, bool canBeOverridden = true)
        {
            // Both sides get identical timing arguments, so they start together.
            primarymotionStateTransition.StartTransition(timeData, durationMs, deferredMs, initialMerginFactor, canBeOverridden);
            secondaryMotionStateTransition.StartTransition(timeData, durationMs, deferredMs, initialMerginFactor, canBeOverridden);
        }

        internal GroupedMotionState DoTransition(ITimeData timeData, GroupedMotionState effectResult)
        {
            var result1 = primarymotionStateTransition.DoTransition(timeData, effectResult.PrimaryState);
            var result2 = secondaryMotionStateTransition.DoTransition(timeData, effectResult.SecondaryState);

            // A new group is built and effectResult is not modified; StateKind, Phase and both
            // flags pass through from the input.
            return new GroupedMotionState()
            {
                PrimaryState = (Models.MotionState)result1,
                SecondaryState = (Models.MotionState)result2,
                StateKind = effectResult.StateKind,
                Phase = effectResult.Phase,
                IsSimulatedState = effectResult.IsSimulatedState,
                UsePhysicalCor = effectResult.UsePhysicalCor,
            };
        }
    }
}
