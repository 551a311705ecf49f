/*
 * Rate-limits a repeating alert. While Started is true, Elapsed turns true once more than
 * AlertRecurency seconds (100 by default) have passed since the last Reset, and Reset restarts the
 * wait.
 */
using System;

namespace GameReaderCommon
{
    public class AlertManager
    {
        int alertRecurency = 100;
        DateTime start;
        bool started;

        public int AlertRecurency
        {
            get
            {
                return alertRecurency;
            }
            set
            {
                alertRecurency = value;
            }
        }

        public bool Started
        {
            get
            {
                return started;
            }

            set
            {
                if (started != value)
                {
                    // Toggling Started sets the start time to MinValue, so right after starting
                    // Elapsed is already true and the first alert fires at once.
                    start = DateTime.MinValue;
                }
                started = value;
            }
        }

        public bool Elapsed
        {
            get
            {
                if (!started)
                    return false;

                return (DateTime.UtcNow - start).TotalSeconds > alertRecurency;
            }
        }

        public void Reset()
        {
            // Calling Reset before the interval passes does nothing, so repeated calls cannot push
            // the next alert further away.
            if (!Elapsed)
                return;

            start = DateTime.UtcNow;
        }
    }

}
