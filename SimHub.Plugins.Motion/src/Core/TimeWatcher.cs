/*
 * Measures time between calls with Stopwatch ticks. GetDtMs returns the milliseconds since the
 * previous call, or since construction, together with the current timestamp in milliseconds. The
 * copy constructor starts from the other watcher's last timestamp and then runs on its own.
 */
using Microsoft.Win32;
using static SimHub.Logging;
using System.Numerics;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Models;
using System.Diagnostics;

namespace SimHub.Plugins.Motion.Core
{
    public class TimeWatcher
    {
        private long oldTimestamp;
        private readonly long ticksPerMs;

        public TimeWatcher()
        {
            // Integer division: with a 10,000,000 Hz stopwatch this is 10000, so 25000 elapsed
            // ticks give 2.5 ms.
            ticksPerMs = Stopwatch.Frequency / 1000;
            this.oldTimestamp = Stopwatch.GetTimestamp();
        }

        public TimeWatcher(TimeWatcher other)
        {
            this.oldTimestamp = other.oldTimestamp;
            this.ticksPerMs = Stopwatch.Frequency / 1000;
        }

        public SimHub.Plugins.Motion.Models.TimeData GetDtMs()
        {
            long now = Stopwatch.GetTimestamp();
            long elapsedTicks = now - this.oldTimestamp;
            this.oldTimestamp = now;
            float dt_ms = elapsedTicks / (float)ticksPerMs;
            double time_ms = now / (double)ticksPerMs;

            return new TimeData(dt_ms, time_ms);
        }

    }
}
