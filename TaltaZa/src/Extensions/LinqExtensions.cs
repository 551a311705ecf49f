using System;
using System.Collections.Generic;
using System.Linq;

namespace TaltaZa.Extensions
{
    /// <summary>
    /// Sequence helpers used across the parts (partial: each member can stand in its own file).
    /// </summary>
    public static partial class LinqExtensions
    {
        /// <summary>
        /// The item at index, or defaultValue when the sequence is null or too short.
        /// </summary>
        public static T ItemAtIndexOrDefault<T>(this IEnumerable<T> source, int index, T defaultValue = default(T))
        {
            if (source == null || index < 0)
                return defaultValue;
            if (source is IList<T> list)
                return index < list.Count ? list[index] : defaultValue;
            foreach (var item in source)
            {
                if (index-- == 0)
                    return item;
            }
            return defaultValue;
        }

        /// <summary>
        /// Enumerable.Reverse by name, for arrays, where a plain .Reverse() binds to the in-place span Reverse.
        /// </summary>
        public static IEnumerable<T> ReverseLegacy<T>(this IEnumerable<T> source)
        {
            return Enumerable.Reverse(source);
        }

        /// <summary>
        /// True when source holds every item of items.
        /// </summary>
        public static bool ContainsAll<T>(this IEnumerable<T> source, IEnumerable<T> items)
        {
            var set = new HashSet<T>(source);
            return items.All(set.Contains);
        }

        /// <summary>
        /// The item after current (the first one after the last); default when current is not in the list.
        /// </summary>
        public static T NextCycle<T>(this IList<T> list, T current)
        {
            var index = list.IndexOf(current);
            return index < 0 ? default(T) : list[(index + 1) % list.Count];
        }

        /// <summary>
        /// The item before current (the last one before the first); default when current is not in the list.
        /// </summary>
        public static T PreviousCycle<T>(this IList<T> list, T current)
        {
            var index = list.IndexOf(current);
            return index < 0 ? default(T) : list[(index + list.Count - 1) % list.Count];
        }

        /// <summary>
        /// The item after current, or the first one when current is the last or not in the list;
        /// default for an empty list.
        /// </summary>
        public static T NextCycleOrFirst<T>(this IList<T> list, T current)
        {
            if (list.Count == 0)
                return default(T);
            var index = list.IndexOf(current);
            return index >= 0 && index < list.Count - 1 ? list[index + 1] : list[0];
        }

        /// <summary>
        /// The item before current, or the last one when current is the first or not in the list;
        /// default for an empty list.
        /// </summary>
        public static T PreviousCycleOrLast<T>(this IList<T> list, T current)
        {
            if (list.Count == 0)
                return default(T);
            var index = list.IndexOf(current);
            return index > 0 ? list[index - 1] : list[list.Count - 1];
        }

        /// <summary>
        /// FirstOrDefault by index, without an enumerator.
        /// </summary>
        public static T FirstOrDefaultFast<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                    return list[i];
            }
            return default(T);
        }
    }
}
