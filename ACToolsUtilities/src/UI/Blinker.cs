// Written for the output plugins: the blink timer that the serial dash screens, the dashboard
// gear and shift light items and the gear-up device settings share; no file declared it. Built from its
// callers: Started/Blink on the wall clock, SetStatus/IsBlink on the game's packet time, BlinkTime.
using System;

namespace ACToolsUtilities.UI
{
    /// <summary>
    /// Once started, alternates on and off phases of BlinkTime milliseconds each, the on phase first;
    /// stopped, it is off. A BlinkTime of 0 or less keeps it on while started.
    /// </summary>
    public class Blinker
    {
        private DateTime? startedAt;
        private DateTime? statusSince;

        public int BlinkTime { get; set; } = 500;

        /// <summary>
        /// Starting an already started blinker keeps its phase.
        /// </summary>
        public bool Started
        {
            get => startedAt.HasValue;
            set
            {
                if (!value)
                    startedAt = null;
                else if (startedAt == null)
                    startedAt = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// True in the on phase, on the wall clock.
        /// </summary>
        public bool Blink => startedAt.HasValue && IsOnPhase(DateTime.UtcNow - startedAt.Value);

        /// <summary>
        /// Starts (at the given time) or stops blinking following a status, for callers that
        /// follow the game's own time.
        /// </summary>
        public void SetStatus(bool status, DateTime time)
        {
            if (!status)
                statusSince = null;
            else if (statusSince == null)
                statusSince = time;
        }

        /// <summary>
        /// True in the on phase at that time of the status set by SetStatus.
        /// </summary>
        public bool IsBlink(DateTime time)
        {
            return statusSince.HasValue && IsOnPhase(time - statusSince.Value);
        }

        private bool IsOnPhase(TimeSpan elapsed)
        {
            if (BlinkTime <= 0)
                return true;
            var ms = Math.Max(0, elapsed.TotalMilliseconds);
            return (long)(ms / BlinkTime) % 2 == 0;
        }
    }
}
