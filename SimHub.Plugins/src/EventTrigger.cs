using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// A trigger for input free plugin actions handling
    /// To be defined on each plugin action creation to support scripted call to this action
    /// </summary>
    public class EventTrigger
    {
        /// <summary>
        /// Triggers the action.
        /// </summary>
        public void Trigger()
        {
            // Invoking with no delegate set does nothing.
            _trigger?.Invoke();
        }

        /// <summary>
        /// ctor should not be public
        /// </summary>
        /// <param name="trigger"></param>
        internal EventTrigger(Action trigger)
        {
            // The constructor is internal, so plugins receive triggers from the framework instead
            // of creating their own.
            _trigger = trigger;
        }

        private Action _trigger;
    }
}
