/*
 * Identifies one repetition of a layer. RepetitionStack lists this repetition's index first,
 * followed by the repeated layer's own RepetitionStack, and builds a new list on each read.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public class LayerRepeatContext
    {
        public Layer RepeatedLayer { get; set; }
        public int RepeatIndex { get; set; }

        public List<int> RepetitionStack {
            get {
                var repIndexes = new List<int> { RepeatIndex };
                repIndexes.AddRange(RepeatedLayer.RepetitionStack);
                return repIndexes;
            }
        }
    }
}
