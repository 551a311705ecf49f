// Written for the motion plugin (issues 23-25): the collection helpers its settings and views call; no TaltaZa file declared them.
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
        /// Grows the list to count items (each new one built from its index) or drops its last items.
        /// </summary>
        public static void SetSize<T>(this IList<T> list, int count, Func<int, T> create)
        {
            while (list.Count > count)
                list.RemoveAt(list.Count - 1);
            while (list.Count < count)
                list.Add(create(list.Count));
        }

        public static void SetSize<T>(this IList<T> list, int count, Func<T> create) => list.SetSize(count, _ => create());

        public static void SetSize<T>(this IList<T> list, int count) where T : new() => list.SetSize(count, _ => new T());
    }
}
