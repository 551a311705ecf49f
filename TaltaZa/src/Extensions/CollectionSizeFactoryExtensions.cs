// Written for SimuLight and the Devices area: the list resizes with a factory for the
// new items, which SimuLight's multi-area devices (MultipleAreaDevice.UpdateCaptureAreas) and the standard
// firmware builder (LED strips, layout positions, fans) call; beside SetSize(size) of CollectionSizeExtensions.
using System;
using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static class CollectionSizeFactoryExtensions
    {
        /// <summary>
        /// Adds items made by the factory at the end, or removes the last ones, until the list holds size
        /// items; true when items were added.
        /// </summary>
        public static bool SetSize<T>(this IList<T> list, int size, Func<T> factory)
        {
            while (list.Count > size)
                list.RemoveAt(list.Count - 1);
            var added = list.Count < size;
            while (list.Count < size)
                list.Add(factory());
            return added;
        }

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
