/*
 * Rate-limits a recurring alert in seconds. Changing Started resets the start time to
 * DateTime.MinValue, so Elapsed is true at once after starting; after Reset it stays false until
 * more than AlertRecurency seconds (100 by default) pass.
 */
using System;

namespace GameReaderCommon
{
    public class AlertManager
    {
        public int AlertRecurency { get => alertRecurency; set => alertRecurency = value; }
        public bool Started
        {
            get => started;
            set
            {
                if (started != value)
                    start = DateTime.MinValue;
                started = value;
            }
        }
        /// <summary>
        /// Restarts the interval only once it has elapsed, so earlier calls don't postpone the next
        /// alert.
        /// </summary>
        public void Reset()
        {
            if (Elapsed)
                start = DateTime.Now;
        }

        public bool Elapsed => started && (DateTime.Now - start).TotalSeconds > alertRecurency;

        DateTime start;

        private int alertRecurency = 100;

        private bool started;
    }
}
