// Written for GameReaderCommon: the averaging helper its callers use; no TaltaZa file declared it.
using System;
using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Average of the selected values, or 0 for an empty sequence.
        /// </summary>
        public static float AverageOrDefault<T>(this IEnumerable<T> source, Func<T, float> selector)
        {
            float sum = 0;
            int count = 0;
            foreach (var item in source)
            {
                sum += selector(item);
                count++;
            }
            return count == 0 ? 0 : sum / count;
        }

        /// <summary>
        /// Average of the selected values, or defaultValue for an empty sequence.
        /// </summary>
        public static double AverageOrDefault<T>(this IEnumerable<T> source, Func<T, double> selector, double defaultValue)
        {
            double sum = 0;
            int count = 0;
            foreach (var item in source)
            {
                sum += selector(item);
                count++;
            }
            return count == 0 ? defaultValue : sum / count;
        }

        /// <summary>
        /// Sum of the selected values, or defaultValue for an empty sequence (used by LedSplit).
        /// </summary>
        public static int SumOrDefault<T>(this IEnumerable<T> source, Func<T, int> selector, int defaultValue)
        {
            int sum = 0;
            int count = 0;
            foreach (var item in source)
            {
                sum += selector(item);
                count++;
            }
            return count == 0 ? defaultValue : sum;
        }
    }
}
