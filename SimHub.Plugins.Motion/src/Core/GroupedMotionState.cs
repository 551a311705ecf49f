/*
 * Bundles a primary and a secondary MotionState with a MotionStateContext holding the state kind,
 * phase and two flags. The group's context properties pass straight through to that context
 * object, so setting StateKind on the group writes into MotionStateContext. Copy construction and
 * Clone duplicate both motion states through their copy constructors and copy the context values
 * into the new group's own context.
 */
using SimHub.Plugins.Motion.Contracts;
using Phase = SimHub.Plugins.Motion.Contracts.Phase;

namespace SimHub.Plugins.Motion.Core
{
    /// <summary>
    /// Groups a primary and a secondary motion state with their shared state context.
    /// </summary>
    public class GroupedMotionState
    {
        /// <summary>
        /// Get-only and created per instance, so a copied group never shares its context object
        /// with the source; the copy constructor copies the four values instead.
        /// </summary>
        public MotionStateContext MotionStateContext { get; } = new MotionStateContext();

        public Models.MotionState PrimaryState { get; set; } = new Models.MotionState();
        public Models.MotionState SecondaryState { get; set; } = new Models.MotionState();

        public GroupedMotionState()
        {
        }

        public GroupedMotionState(string stateKind)
        {
            StateKind = stateKind;
        }

        public GroupedMotionState(GroupedMotionState effectResult)
        {
            PrimaryState = new Models.MotionState(effectResult.PrimaryState);
            SecondaryState = new Models.MotionState(effectResult.SecondaryState);
            StateKind = effectResult.StateKind;
            Phase = effectResult.Phase;
            IsSimulatedState = effectResult.IsSimulatedState;
            UsePhysicalCor = effectResult.UsePhysicalCor;
        }

        /// <summary>
        /// Any target other than Secondary, including Primary, adds to the primary state.
        /// </summary>
        internal void AddToAxis(Models.MotionTarget target, Models.MotionAxis motionAxis, double value)
        {
            var state = target == Models.MotionTarget.Secondary ? SecondaryState : PrimaryState;
            state.AddToAxis(motionAxis, value);
        }

        public string StateKind { get => MotionStateContext.StateKind; set => MotionStateContext.StateKind = value; }
        public Phase Phase { get => MotionStateContext.Phase; set => MotionStateContext.Phase = value; }
        public bool IsSimulatedState { get => MotionStateContext.IsSimulatedState; set => MotionStateContext.IsSimulatedState = value; }
        public bool UsePhysicalCor { get => MotionStateContext.UsePhysicalCor; set => MotionStateContext.UsePhysicalCor = value; }

        /// <summary>
        /// True only when both the primary and the secondary positions match; includeFans is passed
        /// to each comparison.
        /// </summary>
        internal bool ArePositionsEquals(GroupedMotionState finalState, bool includeFans)
        {
            return finalState.PrimaryState.ArePositionsEquals(PrimaryState, includeFans) &&
                finalState.SecondaryState.ArePositionsEquals(SecondaryState, includeFans);
        }

        public GroupedMotionState Clone() => new GroupedMotionState(this);
    }

    public class MotionStateContext
    {
        public string StateKind { get; set; }
        public Phase Phase { get; set; }
        public bool IsSimulatedState { get; set; }
        public bool UsePhysicalCor { get; set; }

        /// <summary>
        /// Returns a memberwise copy of the four properties.
        /// </summary>
        public MotionStateContext Clone() => MemberwiseClone() as MotionStateContext;
    }
}
