// Written for 028's motion effects and settings: the double-buffer, max-by, find-index, any-of, enum attribute and in-place sort helpers their callers use; no TaltaZa file declared them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TaltaZa.Extensions
{
    public static class ListBufferExtensions
    {
        /// <summary>
        /// Copies the items into whichever of the two buffers is not the current list and returns it,
        /// so a reader still holding the current list never sees it change.
        /// </summary>
        public static List<T> SwapAndUpdate<T>(this List<T> items, List<T> current, List<T> buffer1, List<T> buffer2)
        {
            var target = ReferenceEquals(current, buffer1) ? buffer2 : buffer1;
            target.Clear();
            target.AddRange(items);
            return target;
        }

        /// <summary>
        /// The item with the largest key (the first of equal ones); default for an empty source.
        /// </summary>
        public static T MaxBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector) where TKey : IComparable<TKey>
        {
            var found = false;
            T best = default(T);
            TKey bestKey = default(TKey);
            foreach (var item in source)
            {
                var key = selector(item);
                if (!found || key.CompareTo(bestKey) > 0)
                {
                    best = item;
                    bestKey = key;
                    found = true;
                }
            }
            return best;
        }

        /// <summary>
        /// The index of the first item that matches, -1 when none does.
        /// </summary>
        public static int FindIndex<T>(this IList<T> items, Predicate<T> match)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (match(items[i])) return i;
            }
            return -1;
        }

        /// <summary>
        /// The attribute of the given type on the enum value's field, null when it has none.
        /// </summary>
        public static TAttribute GetAttributeOfType<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null ? null : (TAttribute)Attribute.GetCustomAttribute(field, typeof(TAttribute));
        }

        /// <summary>
        /// Whether the source holds at least one of the items.
        /// </summary>
        public static bool ContainsAny<T>(this IEnumerable<T> source, IEnumerable<T> items)
        {
            var set = new HashSet<T>(source);
            foreach (var item in items)
            {
                if (set.Contains(item)) return true;
            }
            return false;
        }

        /// <summary>
        /// Sorts the collection in place by the comparison (stable), moving items so that bindings see the moves.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            var sorted = new List<T>(collection);
            var order = new Dictionary<T, int>();
            for (int i = 0; i < sorted.Count; i++)
            {
                order[sorted[i]] = i;
            }
            sorted.Sort((a, b) => { var c = comparison(a, b); return c != 0 ? c : order[a].CompareTo(order[b]); });
            for (int i = 0; i < sorted.Count; i++)
            {
                var from = collection.IndexOf(sorted[i]);
                if (from != i)
                {
                    collection.Move(from, i);
                }
            }
        }
    }
}
