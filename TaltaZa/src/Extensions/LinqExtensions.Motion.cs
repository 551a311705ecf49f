// Written for the motion plugin: the collection helper its settings and views call (the list resizes are in CollectionSizeExtensions and CollectionSizeFactoryExtensions); no TaltaZa file declared them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaltaZa.Extensions
{
    public static partial class LinqExtensions
    {
        /// <summary>
        /// Smallest selected value, or defaultValue when the sequence is null or empty.
        /// </summary>
        public static TResult MinOrDefault<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector, TResult defaultValue = default(TResult))
        {
            if (source == null)
                return defaultValue;
            var values = source.Select(selector).ToList();
            return values.Count == 0 ? defaultValue : values.Min();
        }

        /// <summary>
        /// The item after current in the list, null when current is the last one or not in it.
        /// </summary>
        public static T Next<T>(this IList<T> items, T current) where T : class
        {
            var index = items.IndexOf(current);
            return index >= 0 && index + 1 < items.Count ? items[index + 1] : null;
        }

        /// <summary>
        /// The item before current in the list, null when current is the first one or not in it.
        /// </summary>
        public static T Previous<T>(this IList<T> items, T current) where T : class
        {
            var index = items.IndexOf(current);
            return index > 0 ? items[index - 1] : null;
        }
    }
}
