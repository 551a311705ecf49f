using System;

namespace TaltaZa
{
    /// <summary>
    /// Lets an action run at most once per interval: a call within the interval of the last run
    /// is dropped. Used from update loops so that a retry does not happen every frame.
    /// </summary>
    public class Debouncer
    {
        private readonly TimeSpan interval;
        private readonly object sync = new object();
        private DateTime lastRun = DateTime.MinValue;

        public Debouncer(int intervalMs)
        {
            interval = TimeSpan.FromMilliseconds(intervalMs);
        }

        /// <summary>
        /// Runs action now unless it ran less than the interval ago; true when it ran.
        /// </summary>
        public bool Debounce(Action action)
        {
            lock (sync)
            {
                var now = DateTime.UtcNow;
                if (now - lastRun < interval)
                {
                    return false;
                }
                lastRun = now;
            }
            action();
            return true;
        }

        /// <summary>
        /// True (and counts as a run) unless the last run was less than the interval ago.
        /// </summary>
        public bool Debounce()
        {
            return Debounce(() => { });
        }

        /// <summary>
        /// Forgets the last run, so the next call runs at once.
        /// </summary>
        public void ResetDebounce()
        {
            lock (sync)
            {
                lastRun = DateTime.MinValue;
            }
        }
    }
}
