/*
 * Blends geometry results between the frozen and new states by delegating to GeometryResult.Mix.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry;

namespace SimHub.Plugins.Motion.Transitions
{
    public class GeometryResultTransition : StateTransitionBase<GeometryResult>
    {
        public GeometryResultTransition() : base(new GeometryResult())
        {

        }

        public GeometryResultTransition(GeometryResult initialState) : base(initialState)
        {

        }

        protected override GeometryResult Mix(GeometryResult newState, GeometryResult frozenState, double transitionPosition, ITimeData timeData, GeometryResult lastMixResult)
        {
            // Passes the complementary factor, 1 - position, together with the frozen state: 1 at
            // position 0 and 0 at the end.
            return newState.Mix(1 - transitionPosition, frozenState);
        }
    }
}
