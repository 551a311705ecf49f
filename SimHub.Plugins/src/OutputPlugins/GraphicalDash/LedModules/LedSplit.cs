/*
 * Stores ordered LED group sizes. Total sums them, giving 0 when there are none, and ToString
 * joins them with "-", so groups 3, 4, 3 give "3-4-3".
 */
using System.Collections.Generic;
using System.Linq;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public class LedSplit
    {
        public int Total => Splitting.SumOrDefault(i => i, 0);
        public int GetCenterSize()
        {
            // Middle group index is ceil(n/2)-1: n=3 gives 1, n=4 gives 1 (lower middle). An empty
            // list gives index -1 and throws.
            return Splitting[(int)(System.Math.Ceiling(Splitting.Count / 2d) - 1)];
        }

        private List<int> Splitting = new List<int>();

        public LedSplit(params int[] data)
        {
            Splitting.AddRange(data);
        }

        public void AddGroup(int ledcount)
        {
            Splitting.Add(ledcount);
        }

        internal int[] GetSplits()
        {
            return Splitting.ToArray();
        }

        public override string ToString()
        {
            return string.Join("-", Splitting);
        }
    }
}
