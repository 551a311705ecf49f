using System;
using System.Globalization;

namespace TaltaZa.Extensions
{
    public static class TimeSpanShortTimeExtensions
    {
        /// <summary>
        /// A lap or sector time as dashboards show it: "1:26.564", or "26.564" under a minute unless
        /// forceMinutes; appendSign puts "+" before positive times. Decimals are cut, not rounded, so
        /// 59.9999 never shows as 60.
        /// </summary>
        public static string ToShortTime(this TimeSpan time, int decimals, bool forceMinutes = false, bool appendSign = false)
        {
            var sign = time < TimeSpan.Zero ? "-" : appendSign ? "+" : "";
            time = time.Duration();
            decimals = Math.Min(7, Math.Max(0, decimals));
            var unit = TimeSpan.TicksPerSecond / (long)Math.Pow(10, decimals);
            var showMinutes = forceMinutes || time.TotalMinutes >= 1;
            var ticks = showMinutes ? time.Ticks % TimeSpan.TicksPerMinute : time.Ticks;
            var seconds = (ticks / unit) / Math.Pow(10, decimals);
            var secondsText = seconds.ToString((showMinutes ? "00" : "0") + (decimals > 0 ? "." + new string('0', decimals) : ""), CultureInfo.InvariantCulture);
            return sign + (showMinutes ? (int)time.TotalMinutes + ":" : "") + secondsText;
        }
    }
}
