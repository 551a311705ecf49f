// Written for GameReaderCommon: the maths helpers its callers use; no TaltaZa file declared them.
using System;

namespace TaltaZa.Extensions
{
    public static partial class MathExtensions
    {
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        /// <summary>
        /// True when value lies within the two bounds, inclusive, whichever is the larger.
        /// </summary>
        public static bool IsBetween(this double value, double bound1, double bound2)
        {
            return value >= Math.Min(bound1, bound2) && value <= Math.Max(bound1, bound2);
        }

        /// <summary>
        /// Where value stands between min (0) and max (1); min may be above max. With clamp, the
        /// result stays within 0..1. Equal bounds give 0.
        /// </summary>
        public static double Offset(this double min, double max, double value, bool clamp = false)
        {
            if (max == min)
            {
                return 0;
            }
            var res = (value - min) / (max - min);
            return clamp ? res.Clamp(0.0, 1.0) : res;
        }

        /// <summary>
        /// Maps value from the range fromMin..fromMax onto toMin..toMax.
        /// </summary>
        public static double Map(this double value, double fromMin, double fromMax, double toMin, double toMax, bool clamp = false)
        {
            return toMin + Offset(fromMin, fromMax, value, clamp) * (toMax - toMin);
        }

        /// <summary>
        /// Maps value piecewise: from0..from1 onto to0..to1, and from1..from2 onto to1..to2.
        /// </summary>
        public static double Map(this double value, double from0, double from1, double from2, double to0, double to1, double to2)
        {
            return value <= from1 ? value.Map(from0, from1, to0, to1) : value.Map(from1, from2, to1, to2);
        }

        /// <summary>
        /// Keeps value at or above min.
        /// </summary>
        public static double LClamp(double value, double min)
        {
            return Math.Max(value, min);
        }

        /// <summary>
        /// Signed difference from one lap fraction (0..1) to another, taken the short way round the
        /// lap: the result lies within -0.5..0.5 and is positive when "to" is ahead.
        /// </summary>
        public static double ShortestDifferencePercent(double from, double to)
        {
            var diff = (to - from) % 1.0;
            if (diff > 0.5) diff -= 1.0;
            if (diff < -0.5) diff += 1.0;
            return diff;
        }
    }
}
