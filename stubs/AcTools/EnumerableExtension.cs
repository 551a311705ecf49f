// Stand-in for AcTools.Utils.Helpers.EnumerableExtension (outside library, not served): the sequence
// helper the parts call.
using System;
using System.Collections.Generic;

namespace AcTools.Utils.Helpers
{
    public static class EnumerableExtension
    {
        /// <summary>Runs the action on each item, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
