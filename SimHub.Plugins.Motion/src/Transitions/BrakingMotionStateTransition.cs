/*
 * Blends incoming motion states against a MotionStateBraker during a transition, rather than
 * against a fixed frozen snapshot. The braker starts from the transition's initial state and from
 * per-axis velocities that the estimator has measured from earlier blended states. Mix then
 * advances the braker every frame. Before any transition has started, Mix blends against the
 * frozen state.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Models;


using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Transitions
{
    public class BrakingMotionStateTransition : StateTransitionBase<IMotionState>
    {
        protected MotionStateBraker? _follower;
        /// <summary>
        /// Created with a time constant of 0.075, but OnTransitionUpdate sets it to 0.1 on every
        /// call, so 0.1 applies after the first update.
        /// </summary>
        MotionStateVelocityEstimator _velocityEstimator;

        public BrakingMotionStateTransition()
            : base(new MotionState())
        {
            _velocityEstimator = new MotionStateVelocityEstimator(0.075);
        }

        public override void StartTransition(ITimeData timeData, double durationMs, double deferredMs = 0, double initialMerginFactor = 0.0, bool canBeOverridden = true)
        {
            base.StartTransition(timeData, durationMs, deferredMs, initialMerginFactor, canBeOverridden);
        }

        protected override void OnTransitionStart(IMotionState initialState, ITimeData timeData)
        {
            // Each start builds a fresh braker, so nothing from an earlier transition carries
            // over; Reset must run before velocities are set on it.
            _follower = new MotionStateBraker();
            _follower.Reset(initialState);

            foreach (var kvp in initialState.GetAllAxis())
            {
                var axis = kvp.Key;
                var velocity = _velocityEstimator.GetVelocity(axis, timeData);

                // Limits depend on the axis unit: angular ±20, millimeters ±100, percent ±50, and
                // any other unit is not clamped. For example, a millimeter axis measured at 250
                // seeds the braker with 100.
                if (axis.IsAngularAxis())
                {
                    velocity = velocity.Clamp(-20, 20);
                }
                else if (axis.GetUnitKind() == UnitKind.Millimeters)
                {
                    velocity = velocity.Clamp(-100, 100);
                }
                else if (axis.GetUnitKind() == UnitKind.Percent)
                {
                    velocity = velocity.Clamp(-50, 50);
                }

                _follower.SetVelocity(axis, velocity);
            }
        }

        protected override void OnTransitionUpdate(IMotionState blendedState, ITimeData timeData)
        {
            _velocityEstimator.SetTimeConstant(0.1);
            _velocityEstimator.Update(blendedState, timeData);
        }

        public override IMotionState DoTransition(ITimeData timeData, IMotionState state)
        {

            return base.DoTransition(timeData, state);
        }

        protected override IMotionState Mix(IMotionState newState, IMotionState frozenState, double transitionPosition, ITimeData timeData, IMotionState lastMixResult)
        {
            if (_follower is null)
            {
                return newState.Mix(1 - transitionPosition, frozenState);
            }


            // Called once per Mix with the clamped frame time; the new state is then blended
            // against the braker's current value instead of the raw frozen state.
            _follower.Update(frozenState, timeData.ClampedDtSeconds);

            return newState.Mix(1 - transitionPosition, _follower.Current);
        }
    }
}
