/*
 * Holds per-sector split times keyed by sector number from 1, and derives cumulative times by
 * summing them.
 */
using System;
using System.Collections.Generic;

namespace GameReaderCommon
{
    public class SectorSplits
    {
        public Dictionary<int, SectorSplitEntry> Data { get; } = new Dictionary<int, SectorSplitEntry>();

        public TimeSpan? GetSectorSplit(int sectorIndex)
        {
            if (Data.ContainsKey(sectorIndex))
                return Data[sectorIndex].SplitTime;

            return null;
        }

        /// <summary>
        /// Sums splits 1 through sectorIndex and returns null at the first gap; e.g. splits of 30 s
        /// and 31 s give 61 s for sector 2, and an index below 1 gives zero.
        /// </summary>
        public TimeSpan? GetSectorTime(int sectorIndex)
        {
            var time = TimeSpan.Zero;

            for (int i = 1; i <= sectorIndex; i++)
            {
                if (Data.ContainsKey(i))
                {
                    time += Data[i].SplitTime;
                }
                else
                {
                    return null;
                }
            }

            return time;
        }

        /// <summary>
        /// Null, zero or negative times are ignored, so an existing entry is kept rather than
        /// cleared.
        /// </summary>
        public void SetSplit(int sindex, TimeSpan? time)
        {
            if (time != null && time > TimeSpan.Zero)
                Data[sindex] = new SectorSplitEntry() { SectorIndex = sindex, SplitTime = time.GetValueOrDefault() };
        }

        public TimeSpan? GetSectorTime(int sectorIndex, bool includePreviousSectors)
        {
            if (!includePreviousSectors)
                return GetSectorSplit(sectorIndex);

            return GetSectorTime(sectorIndex);
        }

        internal void Clear()
        {
            Data.Clear();
        }
    }
}
