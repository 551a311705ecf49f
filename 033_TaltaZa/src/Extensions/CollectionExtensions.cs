// Written for ACToolsUtilities (issue 3): the collection helper its callers (and 028/036) use; no TaltaZa file declared it.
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
    }
}
