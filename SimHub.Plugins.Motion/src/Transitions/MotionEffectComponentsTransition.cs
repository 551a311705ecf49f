/*
 * Specializes the transition base for lists of motion effect components. Blending is handed to the
 * components' own Mix extension. EvaluateDurationTo compares an incoming list with the last
 * output, which DoTransition stores on every frame.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using static TaltaZa.Extensions.MathExtensions;

namespace SimHub.Plugins.Motion.Transitions
{
    /// <summary>
    /// Blends lists of effect components during a transition.
    /// </summary>
    public class MotionEffectComponentsTransition : StateTransitionBase<IList<MotionEffectComponent>>
    {
        /// <summary>
        /// The initial state is an empty list, so before the first DoTransition every axis reads as
        /// 0 in EvaluateDurationTo.
        /// </summary>
        public MotionEffectComponentsTransition() : base(new System.Collections.Generic.List<MotionEffectComponent>())
        {
        }

        protected override IList<MotionEffectComponent> Mix(IList<MotionEffectComponent> newState, IList<MotionEffectComponent> frozenState, double transitionPosition, ITimeData timeData, IList<MotionEffectComponent> lastMixResult)
        {
            // The extension takes its arguments as new state, then position, then frozen state,
            // which is not the order the override receives them in.
            return Contracts.MotionEffectComponentExtensions.Mix(newState, transitionPosition, frozenState);
        }

        /// <summary>
        /// Estimates a duration in ms from the largest yaw or roll output change, at 15 units per
        /// second. For example, a change of 30 gives 2000.
        /// </summary>
        internal int EvaluateDurationTo(IList<MotionEffectComponent> res)
        {
            IList<MotionEffectComponent> lastState = GetLastState();
            IList<MotionEffectComponent> newState = res;

            // A list with no entry for an axis counts that axis as 0. Each term is truncated to
            // int. For example, yaw going from 10 to 0 gives 666, and roll going from 5 to 0 gives
            // 333, so the result is 666.
            return new[] {
                (int)((Math.Abs((lastState.FirstOrDefault(i => i.MotionAxis == Models.MotionAxis.YawDegrees)?.OutputValueWithGain ?? 0) -
                        (newState.FirstOrDefault(i => i.MotionAxis == Models.MotionAxis.YawDegrees)?.OutputValueWithGain ?? 0))) / 15 * 1000),
                (int)((Math.Abs((lastState.FirstOrDefault(i => i.MotionAxis == Models.MotionAxis.RollDegrees)?.OutputValueWithGain ?? 0) -
                        (newState.FirstOrDefault(i => i.MotionAxis == Models.MotionAxis.RollDegrees)?.OutputValueWithGain ?? 0))) / 15 * 1000),
                (int)((Math.Abs((lastState.FirstOrDefault(i => i.MotionAxis == Models.MotionAxis.YawDegrees)?.OutputValueWithGain ?? 0) -
                        (newState.FirstOrDefault(i => i.MotionAxis == Models.MotionAxis.YawDegrees)?.OutputValueWithGain ?? 0))) / 15 * 1000),
            }.Max();
        }
    }
}
