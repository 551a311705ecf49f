// Written for the game readers: Between and In, which the readers call on numbers and no
// TaltaZa file declared.
using System;
using System.Linq;

namespace TaltaZa.Extensions
{
    public static class ComparableExtensions
    {
        /// <summary>
        /// True when value lies within min..max, both included.
        /// </summary>
        public static bool Between<T>(this T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }

        /// <summary>
        /// True when value equals one of values.
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }
    }
}
