using System;
using System.Globalization;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText
{
    public abstract partial class TimespanBehavior
    {
        /// <summary>
        /// The text of a time as the settings ask: seconds only ("92.45"), short time ("1:32.45",
        /// minutes shown when over a minute or when ForceMinutes is set) or full time ("00:01:32").
        /// Decimals are cut, not rounded. No value shows as zero.
        /// </summary>
        public string Format(TimeSpan? value)
        {
            var time = value ?? TimeSpan.Zero;
            if (Settings.TimeFormat == TimeFormat.ShortTime)
                return time.ToShortTime(Settings.SecondsDecimals, Settings.ForceMinutes, Settings.AlwaysAppendSign);

            var sign = time < TimeSpan.Zero ? "-" : Settings.AlwaysAppendSign ? "+" : "";
            time = time.Duration();
            if (Settings.TimeFormat == TimeFormat.FullTime)
                return sign + time.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);

            var decimals = Math.Min(7, Math.Max(0, Settings.SecondsDecimals));
            var scale = Math.Pow(10, decimals);
            var seconds = (time.Ticks / (TimeSpan.TicksPerSecond / (long)scale)) / scale;
            return sign + seconds.ToString("0" + (decimals > 0 ? "." + new string('0', decimals) : ""), CultureInfo.InvariantCulture);
        }
    }
}
