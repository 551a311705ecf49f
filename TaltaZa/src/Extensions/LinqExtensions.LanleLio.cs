using System;
using System.Collections.Generic;
using System.Linq;

namespace TaltaZa.Extensions
{
    public static partial class LinqExtensions
    {
        /// <summary>
        /// Largest selected value, or defaultValue when the sequence is null or empty.
        /// </summary>
        public static TResult MaxOrDefault<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector, TResult defaultValue = default(TResult))
        {
            if (source == null)
                return defaultValue;
            var values = source.Select(selector).ToList();
            return values.Count == 0 ? defaultValue : values.Max();
        }

        /// <summary>
        /// The value stored under key, or a value built by buildDefault; the built value is not stored.
        /// </summary>
        public static TValue GetValueOrBuildDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> buildDefault)
        {
            return dictionary.TryGetValue(key, out var value) ? value : buildDefault();
        }
    }
}
