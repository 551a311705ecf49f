using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Transitions;
using System;
using System.Linq;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Geometry.AxisOffsets
{
    /// <summary>
    /// Isolates the logic to apply
    /// all the movements of axis offsets
    /// </summary>
    public class OffsetComponentManager
    {
        /// <summary>
        /// Not readonly because ResetStatesBeforeStarting replaces it with a recreated instance.
        /// </summary>
        private SmoothDoubleTransition transition;
        private double effectiveValue;

        public OffsetComponentManager(double maxVelocity,
                                      double acceleration,
                                      double deceleration,
                                      Func<IMotionState, double> getValueFunc)
        {
            transition = new SmoothDoubleTransition(maxVelocity, acceleration, deceleration);
            GetValueFunc = getValueFunc;
        }

        public Func<IMotionState, double> GetValueFunc { get; }

        /// <summary>
        /// Call this method to reset the states because
        /// when the SimHub software restart at startup does not stop the plugins.
        /// </summary>
        public void ResetStatesBeforeStarting()
        {
            // Swaps in a new transition object so the manager does not keep using the one from
            // before the restart.
            transition = transition.Recreate();
        }

        /// <summary>
        /// Updates and gets the axis offset value.
        /// </summary>
        /// <param name="timeData">Contains the elapsed time.</param>
        /// <param name="state">Motion state to use.</param>
        /// <param name="motionStateContext">Motion lifecycle state context.</param>
        /// <param name="direct">The direct value. </param>
        /// <returns>Returns the modified value of the offset.</returns>
        public double UpdateAndGetValue(ITimeData timeData, IMotionState state, MotionStateContext motionStateContext, bool direct)
        {
            // Order matters: the raw value is read first, then filtered by phase, then smoothed. A
            // zero target while parking is therefore approached gradually within the velocity and
            // acceleration limits, not applied instantly; an offset at 5 entering BeforePark moves
            // from 5 toward 0 over several updates.
            effectiveValue = transition.GetValue(timeData, GetTargetOffset(state, GetValueFunc(state), motionStateContext, direct));
            return effectiveValue;
        }

        /// <summary>
        /// Returns the offset target when the platform is in the correct start of stop phase, otherwise returns zero.
        /// </summary>
        /// <param name="state">The platform state.</param>
        /// <param name="target">The current target offset value.</param>
        /// <param name="motionStateContext">The MotionStateContext value.</param>
        /// <param name="direct">True when the target offset is a direct value and it does not require to wait for the offset to be configured back to zero.</param>
        /// <returns>Returns the offset target modified according to the Phase.</returns>
        public double GetTargetOffset(IMotionState state, double target, MotionStateContext motionStateContext, bool direct)
        {
            var result = 0d;

            // Direct mode skips the phase check, so the raw target passes through even during
            // BeforePark or ExitPark.
            if (direct)
            {
                result = target;
                return result;
            }

            // BeforePark and ExitPark force the target to zero so the offset returns to neutral
            // around parking; every other phase uses the raw target.
            switch (motionStateContext.Phase)
            {
                case Phase.BeforePark:
                case Phase.ExitPark:
                    result = 0;
                    break;
                default:
                    result = target;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the last value moved on this offset.
        /// </summary>
        /// <returns>Last value moved on this offset.</returns>
        internal double GetValue()
        {
            // Reads the transition rather than the stored result, so after
            // ResetStatesBeforeStarting it reflects the recreated transition.
            return transition.GetLastValue();
        }

        /// <summary>
        /// Ready for park once the offset has reached the target it must hold in this phase (zero
        /// around parking, unless direct).
        /// </summary>
        public bool IsReadyForPark(IMotionState state, MotionStateContext motionStateContext, bool direct)
        {
            return Math.Abs(GetValue() - GetTargetOffset(state, GetValueFunc(state), motionStateContext, direct)) < 1e-6;
        }
    }

    /// <summary>
    /// Maintains a collection of OffsetComponentManager objects
    /// And exposes methods that delegates to each OffsetComponentManager.
    /// </summary>
    public class OffsetComponentManagerCollection
    {
        private readonly Func<bool> isDirectMode;
        /// <summary>
        /// One manager per id.
        /// </summary>
        private readonly Dictionary<OffsetComponentId, OffsetComponentManager> offsets = new Dictionary<OffsetComponentId, OffsetComponentManager>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isDirectMode">Delegate method that tells if engine modes is direct or not.</param>
        public OffsetComponentManagerCollection(Func<bool> isDirectMode)
        {
            this.isDirectMode = isDirectMode;
        }

        /// <summary>
        /// Registers an offset inside the collection.
        /// </summary>
        /// <param name="id">Id of the offset component.</param>
        /// <param name="maxVelocity">Maximum velocity of the offset.</param>
        /// <param name="acceleration">Acceleration of the offset.</param>
        /// <param name="deceleration">Deceleration of the offset.</param>
        /// <param name="getValueFunc">Function to obtain the raw value.</param>
        public void Register(OffsetComponentId id, double maxVelocity, double acceleration, double deceleration, Func<IMotionState, double> getValueFunc)
        {
            // Indexer assignment means registering an existing id replaces its manager and its
            // motion state instead of throwing.
            offsets[id] = new OffsetComponentManager(maxVelocity, acceleration, deceleration, getValueFunc);
        }

        public void ResetStatesBeforeStarting()
        {
            foreach (var offset in offsets.Values)
            {
                offset.ResetStatesBeforeStarting();
            }
        }

        public double UpdateAndGetValue(OffsetComponentId id, ITimeData timeData, IMotionState state, MotionStateContext motionStateContext)
        {
            // Direct mode is queried on every call, so a mode change applies from the next update.
            // An unregistered id throws KeyNotFoundException, as in GetValue and the indexer.
            return offsets[id].UpdateAndGetValue(timeData, state, motionStateContext, isDirectMode());
        }

        /// <summary>
        /// Gets the offeset value of the given id.
        /// </summary>
        /// <param name="id">Offset id.</param>
        /// <returns>Offset value of the given id.</returns>
        public double GetValue(OffsetComponentId id)
        {
            return offsets[id].GetValue();
        }

        public bool IsReadyForPark(IMotionState state, MotionStateContext motionStateContext)
        {
            var direct = isDirectMode();
            // Direct mode is read once so every offset is judged under the same mode; with no
            // registered offsets All returns true.
            return offsets.Values.All(offset => offset.IsReadyForPark(state, motionStateContext, direct));
        }

        public OffsetComponentManager this[OffsetComponentId id] => offsets[id];

        /// <summary>
        /// Check this before GetValue or the indexer to avoid KeyNotFoundException for unregistered
        /// ids.
        /// </summary>
        public bool Contains(OffsetComponentId id) => offsets.ContainsKey(id);
    }
}
