using System;
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Vibrations
{
    internal static class IndexExtensions
    {
        /// <summary>The positions (from 0) of the items that match.</summary>
        public static IEnumerable<int> FindAllIndexes<T>(this IEnumerable<T> source, Func<T, bool> match)
        {
            // Lazy. Every item is counted, matched or not, e.g. a, b, a matched against a yields 0
            // and 2.
            int index = 0;
            foreach (var item in source)
            {
                if (match(item))
                    yield return index;
                index++;
            }
        }
    }
}
