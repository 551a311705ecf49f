using System;

namespace GameReaderCommon
{
    /// <summary>
    /// The best time of one sector among the opponents, and who set it.
    /// </summary>
    public class BestOpponentSplit
    {
        public Opponent Opponent { get; set; }
        public TimeSpan SplitTime { get; set; }
        public int OpponentIndex { get; set; }
        public string OpponentId { get; set; }
        public int SectorIndex { get; set; }
    }
}
