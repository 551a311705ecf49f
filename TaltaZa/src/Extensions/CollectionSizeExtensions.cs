// Written for the output plugins: the list resize that the control remapper's output
// buttons (TargetControllerMapping.Update) and the OLED labels editor call; no TaltaZa file declared it.
using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static class CollectionSizeExtensions
    {
        /// <summary>
        /// Adds new items at the end, or removes the last ones, until the list holds size items;
        /// the items kept are left as they are.
        /// </summary>
        public static void SetSize<T>(this IList<T> list, int size) where T : new()
        {
            while (list.Count > size)
                list.RemoveAt(list.Count - 1);
            while (list.Count < size)
                list.Add(new T());
        }
    }
}
