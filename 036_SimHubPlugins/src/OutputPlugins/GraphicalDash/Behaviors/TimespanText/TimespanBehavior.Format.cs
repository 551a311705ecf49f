using System;
using System.Globalization;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText
{
    public abstract partial class TimespanBehavior
    {
        /// <summary>
        /// The text of a time as the settings ask: seconds only ("92.45"), short time ("1:32.45",
        /// minutes shown when over a minute or when ForceMinutes is set) or full time ("00:01:32").
        /// Decimals are cut, not rounded, so 59.999 never shows as 60. No value shows as zero.
        /// </summary>
        public string Format(TimeSpan? value)
        {
            var time = value ?? TimeSpan.Zero;
            var sign = time < TimeSpan.Zero ? "-" : Settings.AlwaysAppendSign ? "+" : "";
            time = time.Duration();
            if (Settings.TimeFormat == TimeFormat.FullTime)
                return sign + time.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);

            var decimals = Math.Min(7, Math.Max(0, Settings.SecondsDecimals));
            var unit = TimeSpan.TicksPerSecond / (long)Math.Pow(10, decimals);
            var showMinutes = Settings.TimeFormat == TimeFormat.ShortTime && (Settings.ForceMinutes || time.TotalMinutes >= 1);
            var ticks = showMinutes ? time.Ticks % TimeSpan.TicksPerMinute : time.Ticks;
            var seconds = (ticks / unit) / Math.Pow(10, decimals);
            var secondsText = seconds.ToString((showMinutes ? "00" : "0") + (decimals > 0 ? "." + new string('0', decimals) : ""), CultureInfo.InvariantCulture);
            return sign + (showMinutes ? (int)time.TotalMinutes + ":" : "") + secondsText;
        }
    }
}
