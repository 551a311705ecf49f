// Written for ACToolsUtilities (issue 3): the collection helper its callers (and 028/036) use; no TaltaZa file declared it.
using System;
using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds each item in order (for a set, items already there are skipped as Add does).
        /// </summary>
        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// The first item matching the predicate; when none does, the factory's item is added and returned.
        /// </summary>
        public static T FindOrAdd<T>(this ICollection<T> collection, Func<T, bool> predicate, Func<T> factory)
        {
            foreach (var item in collection)
            {
                if (predicate(item))
                    return item;
            }
            var created = factory();
            collection.Add(created);
            return created;
        }
    }
}
