// Written for the Devices area (issue 18): the list resize with a per-index factory that the standard
// firmware builder calls for its LED strips, layout positions and fans; no TaltaZa file declared it.
using System;
using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static class CollectionSizeFactoryExtensions
    {
        /// <summary>
        /// Adds items made by create(index) at the end, or removes the last ones, until the list holds
        /// size items; the items kept are left as they are.
        /// </summary>
        public static void SetSize<T>(this IList<T> list, int size, Func<int, T> create)
        {
            while (list.Count > size)
                list.RemoveAt(list.Count - 1);
            while (list.Count < size)
                list.Add(create(list.Count));
        }
    }
}
