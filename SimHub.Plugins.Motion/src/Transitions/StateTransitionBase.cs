/*
 * Blends from a frozen state to the live state over time. StartTransition freezes the last output.
 * Later DoTransition calls return that frozen state during the deferral, then the subclass Mix of
 * frozen and new with an eased position, then the new state once the duration has passed. Time
 * advances on each call by the real delta, clamped to 1–10 ms. A start during a transition that
 * cannot be overridden extends the running timing instead of replacing it.
 */
using SimHub.Motion;
using SimHub.Plugins.Motion.Contracts;
using System;
using System.Text;
using static TaltaZa.Extensions.MathExtensions;

namespace SimHub.Plugins.Motion.Transitions
{
    public abstract class StateTransitionBase<T>
    {
        /// <summary>
        /// Frozen "from" state captured at start; cleared on stop.
        /// </summary>
        private T lastTransitionState;
        private double lastTransitionDuration;
        private double lastTransitionDeferredMs;

        /// <summary>
        /// Last value returned by DoTransition; the next start freezes it.
        /// </summary>
        private T lastState;
        /// <summary>
        /// Milliseconds counted since the start from clamped per-call deltas, not from wall time.
        /// </summary>
        private double transitionPast;
        /// <summary>
        /// Lower bound of the blend weight passed to Mix.
        /// </summary>
        private double initialMergingFactor;
        /// <summary>
        /// AND of canBeOverridden over every start since the last stop or idle frame.
        /// </summary>
        private bool lastCanBeOverridden = true;
        private double lastTimeMs;
        /// <summary>
        /// Previous Mix output, handed back to Mix; reset to default whenever no blend happens.
        /// </summary>
        private T lastMixResult;

        /// <summary>
        /// Eased 0–1 position inside the blend phase, taken before the merging factor is applied.
        /// </summary>
        public double TransitionPosition { get; private set; }
        /// <summary>
        /// Linear 0–1 share of the deferral plus duration that has passed; 1 when idle.
        /// </summary>
        public double TransitionProgress { get; private set; }

        public event EventHandler TransitionFinished;
        public bool InTransition { get; private set; }

        protected StateTransitionBase(T initialState)
        {
            lastState = initialState;
        }


        /// <summary>
        /// Called with the blend weight, which runs from the merging factor up to 1, and with the
        /// previous Mix output.
        /// </summary>
        protected abstract T Mix(T newState, T frozenState, double transitionPosition, ITimeData timeData, T lastMixResult);

        public virtual void StartTransition(ITimeData timeData, double durationMs, double deferredMs = 0, double initialMerginFactor = 0, bool canBeOverridden = true)
        {
            StartTransitionInternal(timeData, durationMs, deferredMs, initialMerginFactor, canBeOverridden);
        }

        /// <summary>
        /// Starts a new effect transition only if not already in one
        /// </summary>
        /// <param name="timeData"></param>
        /// <param name="durationMs"></param>
        /// <param name="deferredMs"></param>
        /// <param name="canBeOverridden"></param>
        private void StartTransitionInternal(ITimeData timeData, double durationMs, double deferredMs, double initialMergingFactor, bool canBeOverridden)
        {
            var elapsedMilliseconds = timeData.TimeMs;
            deferredMs = deferredMs.Clamp(0, 10000);
            // The 1 ms minimum keeps the blend-phase division from being a division by zero.
            durationMs = durationMs.Clamp(1, 10000);

            // When idle, or when the running transition may be overridden, the new timing replaces
            // the old one.
            if (!InTransition || lastCanBeOverridden)
            {
                // Start a fresh new transition
                lastTransitionDuration = durationMs;
                lastTransitionDeferredMs = deferredMs;
            }
            else
            {
                // Transitions must share the already elapsed timing
                var pastDeferred = Math.Max(0, lastTransitionDeferredMs - transitionPast);
                // Remaining deferral and remaining total of the running transition: deferred 500,
                // duration 1000 and 200 ms past give 300 and 1300.
                var pastFull = Math.Max(0, lastTransitionDeferredMs + lastTransitionDuration - transitionPast);
                // The start is skipped when the remaining deferral alone covers the whole request,
                // for example 300 left against 100 + 100.
                if (pastDeferred >= (durationMs + deferredMs))
                {
                    MotionLogging.Current.Debug($"Skipping transition");
                    return;
                }

                // Continuing the example with 800 ms requested and no deferral: duration is
                // max(500, 1300) = 1300 and deferral is max(0, 300) = 300.
                var newDuration = Math.Max(durationMs - pastDeferred, pastFull);
                var newDeferred = Math.Max(deferredMs, pastDeferred);

                // Only logs the inputs; the long timing is still applied.
                if (newDuration + newDeferred > 20000)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine($"requested durationMs: {durationMs}");
                    sb.AppendLine($"requested deferredMs: {deferredMs}");

                    sb.AppendLine($"currentTimeMs: {elapsedMilliseconds}");
                    sb.AppendLine($"transitionPast: {transitionPast}");
                    sb.AppendLine($"lastTransitionDeferredMs: {lastTransitionDeferredMs}");
                    sb.AppendLine($"lastTransitionDuration: {lastTransitionDuration}");

                    sb.AppendLine($"newDuration: {newDuration}");
                    sb.AppendLine($"newDeferred: {newDeferred}");
                    MotionLogging.Current.Error($"{GetType().Name}" + "Transition timing computation wrong" + "\r\n" + sb.ToString() + "\r\n" + new System.Diagnostics.StackTrace().ToString());
                }

                lastTransitionDuration = newDuration;
                lastTransitionDeferredMs = newDeferred;
            }
            this.initialMergingFactor = initialMergingFactor;
            InTransition = true;
            TransitionPosition = 0;
            // Freezing the last output lets a restart mid-transition continue from what was
            // actually returned, without a jump.
            lastTransitionState = lastState;
            // Once a start is not overridable, later starts merge their timing until the
            // transition stops.
            lastCanBeOverridden &= canBeOverridden;
            // The timer restarts, so the merged durations count from now.
            transitionPast = 0;

            OnTransitionStart(lastTransitionState, timeData);
            if (lastTransitionDuration + lastTransitionDeferredMs > 20000)
            {
                MotionLogging.Current.Error($"{GetType().Name} : Transition timing is too long : {lastTransitionDuration.ToString()}, {lastTransitionDeferredMs.ToString()}" + "\r\n" + new System.Diagnostics.StackTrace().ToString());
            }
        }

        public virtual T DoTransition(ITimeData timeData, T state)
        {
            return DoTransitionInternal(timeData, state);
        }

        /// <summary>
        /// Handles a transition from a previous state (if in transition)
        /// </summary>
        /// <param name="timeData"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        private T DoTransitionInternal(ITimeData timeData, T state)
        {
            // lastState is set after mixing, so a later start freezes this exact output.
            var newState = GetFinalState(state, timeData);
            lastState = newState;
            OnTransitionUpdate(newState, timeData);
            return newState;
        }

        protected virtual void OnTransitionStart(T initialState, ITimeData timeData)
        {

        }

        protected virtual void OnTransitionUpdate(T blendedState, ITimeData timeData)
        {
        }

        /// <summary>
        /// Handles transition between states
        /// </summary>
        /// <param name="state"></param>
        /// <param name="timeData"></param>
        /// <returns></returns>
        private T GetFinalState(T state, ITimeData timeData)
        {
            // Ref time
            var newMs = timeData.TimeMs;
            // Example: a 33 ms frame counts as 10, and a paused or backward clock counts as 1, so
            // a 2000 ms transition needs at least 200 calls.
            var trueDeltaMs = Math.Max(Math.Min(10.0d, newMs - lastTimeMs), 1);
            transitionPast += trueDeltaMs;
            lastTimeMs = newMs;


            if (InTransition)
            {
                if (transitionPast < 0)
                {
                    MotionLogging.Current.Error("Transition timing invalid");
                }

                if (lastTransitionDuration + lastTransitionDeferredMs > 12000)
                {
                    MotionLogging.Current.Debug("Transition timing is too long");
                }

                // Past the end, the transition stops and this call returns the new state
                // unblended.
                if (transitionPast > lastTransitionDuration + lastTransitionDeferredMs)
                {
                    StopTransition();
                }
                else
                {
                    TransitionProgress = transitionPast / (lastTransitionDeferredMs + lastTransitionDuration);
                    if (transitionPast >= lastTransitionDeferredMs)
                    {
                        // Blend-phase fraction: with a 50 ms deferral and a 2000 ms duration, 1050
                        // ms past gives 0.5.
                        double blending = (transitionPast - lastTransitionDeferredMs) / lastTransitionDuration;
                        blending = TransitionHelpers.EaseInOut(blending, 0, 1);
                        TransitionPosition = blending;


                        // Raises the start of the blend: a factor of 0.3 turns eased 0 into 0.3
                        // and keeps 1 at 1.
                        blending = blending * (1 - initialMergingFactor) + initialMergingFactor;

                        var res = Mix(state, lastTransitionState, blending, timeData, lastMixResult);
                        lastMixResult = res;
                        return res;
                    }
                    else
                    {
                        lastMixResult = default;
                        TransitionPosition = 0;
                        // During the deferral, the frozen state is held unchanged.
                        return lastTransitionState;
                    }
                }
            }
            else
            {
                // When idle, clears the counters so the next start begins from zero.
                lastMixResult = default;
                transitionPast = 0;
                TransitionPosition = 0;
                TransitionProgress = 1;
                lastCanBeOverridden = true;
            }

            return state;
        }

        /// <summary>
        /// Handlers of TransitionFinished see InTransition as false, but they run before
        /// TransitionProgress is set to 1.
        /// </summary>
        public void StopTransition()
        {
            lastTransitionState = default;
            InTransition = false;
            TransitionFinished?.Invoke(this, new EventArgs());
            TransitionProgress = 1;
            lastCanBeOverridden = true;
            lastMixResult = default;
        }

        internal T GetLastState()
        {
            return lastState;
        }
    }
}
