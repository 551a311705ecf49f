using System;
using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static partial class MathExtensions
    {
        /// <summary>
        /// value limited to the range min..max.
        /// </summary>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }

        /// <summary>
        /// Every integer from start to end, both included, stepping towards end.
        /// </summary>
        public static IEnumerable<int> EnumerateRange(int start, int end)
        {
            var step = end >= start ? 1 : -1;
            for (var i = start; ; i += step)
            {
                yield return i;
                if (i == end)
                    yield break;
            }
        }
    }
}
