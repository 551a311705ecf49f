/*
 * Time step in milliseconds and seconds plus a timestamp. The parameterless constructor leaves all
 * three at 0. ClampedDtSeconds keeps the step between 0.002 and 0.01 seconds: 25 ms gives 0.01,
 * and 0 gives 0.002.
 */
using System;

using Newtonsoft.Json;

using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Models
{
    public class TimeData : ITimeData
    {
        public TimeData(double dtMs, double timeMs)
        {
            this.DtMs = dtMs;
            this.DtSeconds = dtMs / 1000d;
            this.TimeMs = timeMs;
        }

        internal TimeData()
        {
        }

        [JsonProperty] public double DtMs { get; private set; }

        [JsonProperty] public double DtSeconds { get; internal set; }

        [JsonProperty]
        public double TimeMs { get; internal set; }

        [JsonIgnore]
        public double ClampedDtSeconds => Math.Min(Math.Max(this.DtSeconds, 0.002), 0.01); // Prevents extreme dt (start-up lag / pause)
    }
}
