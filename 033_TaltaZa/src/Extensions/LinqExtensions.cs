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
    }
}
