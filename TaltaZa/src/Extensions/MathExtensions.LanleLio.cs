using System.Collections.Generic;

namespace TaltaZa.Extensions
{
    public static partial class MathExtensions
    {
        /// <summary>
        /// Every integer from start to end, both included, stepping towards end.
        /// </summary>
        public static IEnumerable<int> EnumerateRange(int start, int end)
        {
            var step = end >= start ? 1 : -1;
            for (var i = start; ; i += step)
            {
                yield return i;
                if (i == end)
                    yield break;
            }
        }
    }
}
