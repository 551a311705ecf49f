/*
 * Records a timed trigger for a named role and owner; it starts at construction in UTC and counts
 * as expired once more than Duration milliseconds have passed.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
    class RoleTrigger
    {
        public string OwnerId { get; set; }

        public string RoleName { get; set; }

        public int Duration { get; set; }

        public bool IsExpired => (DateTime.UtcNow - StartDate).TotalMilliseconds > Duration;

        public DateTime? EndedAt { get; internal set; }

        public DateTime StartDate { get; set; } = DateTime.UtcNow;
    }
}
