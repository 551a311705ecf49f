/*
 * Ties an owner and role to a timed window: IsExpired turns true once more than Duration
 * milliseconds have passed since StartDate, which defaults to the creation time in UTC.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
    class RoleTrigger
    {
        public string OwnerId { get; set; }
        public string RoleName { get; set; }

        public DateTime StartDate { get; set; } = DateTime.UtcNow;
        public bool IsExpired { get => (DateTime.UtcNow - StartDate).TotalMilliseconds > Duration; }

        public DateTime? EndedAt { get; internal set; }

        public int Duration { get; set; }
    }
}
