/*
 * Stores one lap's times measured from lap start, keyed by sector number from 1, and derives
 * single-sector splits by subtracting neighbours. The two factories fill it from millisecond
 * values that are either already cumulative or per-sector splits. Both set SectorsCount to the
 * number of values, which GetLapTime uses as the key of the final sector.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameReaderCommon
{
    public class SectorTimes
    {
        public static SectorTimes FromTimes(params double?[] milliseconds)
        {
            var res = new SectorTimes();
            res.SectorsCount = milliseconds.Length;

            for (int i = 0; i < milliseconds.Length; i++)
            {
                // Values are stored as given; a null becomes 0 and, like any non-positive value,
                // leaves that sector empty.
                res.StoreStectorTime(i + 1, Math.Round(milliseconds[i].GetValueOrDefault(), 3));
            }

            return res;
        }

        public static SectorTimes FromMillisecondsSplits(params double?[] milliseconds)
        {
            var res = new SectorTimes();
            res.SectorsCount = milliseconds.Length;

            for (int i = 0; i < milliseconds.Length; i++)
            {
                // Sector n gets the running sum of splits 1..n only while every split so far is
                // positive; e.g. 30000, 31000, null stores 30 s and 61 s and leaves sector 3
                // empty.
                if (milliseconds.Take(i + 1).All(j => j.HasValue && j.Value > 0))
                    res.StoreStectorTime(i + 1, Math.Round(milliseconds.Take(i + 1).Sum(j => j.Value), 3));
            }

            return res;
        }

        public int LapNumber { get; set; } = -1;
        public Dictionary<int, SectorHistoryEntry> Data { get; } = new Dictionary<int, SectorHistoryEntry>();

        /// <summary>
        /// Not serialized, so after JSON loading it reads 0 until set again, and GetLapTime then
        /// looks up sector 0.
        /// </summary>
        [JsonIgnore]
        public int SectorsCount { get; set; }

        public void StoreStectorTime(int sindex, double? milliseconds)
        {
            if (milliseconds.HasValue && milliseconds > 0)
                StoreStectorTime(sindex, TimeSpan.FromMilliseconds(milliseconds.Value));
        }

        public void StoreStectorTime(int sindex, TimeSpan? time)
        {
            if (time != null && time > TimeSpan.Zero)
                Data[sindex] = new SectorHistoryEntry() { SectorIndex = sindex, SectorTime = time.GetValueOrDefault() };
        }

        /// <summary>
        /// Sector 1's split is its own time; later splits need both this sector and the previous
        /// one, otherwise null.
        /// </summary>
        public TimeSpan? GetSectorSplit(int sectorIndex)
        {
            if (sectorIndex == 1 && this.Data.ContainsKey(1))
                return this.Data[1].SectorTime;

            if (sectorIndex > 1 && this.Data.ContainsKey(sectorIndex) && this.Data.ContainsKey(sectorIndex - 1))
            {
                return
                    this.Data[sectorIndex].SectorTime
                    - this.Data[sectorIndex - 1].SectorTime;
            }

            return null;
        }

        public TimeSpan? GetLapTime()
        {
            return GetSectorTime(SectorsCount);
        }

        public TimeSpan? GetSectorTime(int sectorIndex)
        {
            if (this.Data.ContainsKey(sectorIndex))
                return this.Data[sectorIndex].SectorTime;

            return null;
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

        /// <summary>
        /// The next sector is the highest stored key plus one, e.g. 3 after sectors 1 and 2; with
        /// no entries the caller's default is returned.
        /// </summary>
        internal int? GetNextSector(int? defaultValue)
        {
            if (!this.Data.Any())
                return defaultValue;

            return this.Data.Max(i => i.Key) + 1;
        }
    }
}
