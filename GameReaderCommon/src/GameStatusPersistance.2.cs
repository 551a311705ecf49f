/*
 * Holds per-session running state: lap history, sector times of the lap in progress, odometers,
 * speed maxima, a fuel snapshot, last-lap tyre wear and split deltas. SectorTimes keeps one
 * cumulative time per sector index, which the split helpers turn into per-sector durations by
 * subtracting the previous index. SessionLapHistory entries carry their own sector details and
 * feed the best-lap and best-sector queries. ResetSessionId and ResetLapSectors reset different
 * subsets of this state, so a full restart needs both.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameReaderCommon
{
    public class HiddenAttribute : Attribute
    {
        public HiddenAttribute()
        { }
    }

    public class GameStatusPersistance
    {
        public double LastLapTyreWearFrontLeft2 { get; internal set; }
        public double LastLapTyreWearFrontRight2 { get; internal set; }
        public double LastLapTyreWearRearLeft2 { get; internal set; }
        public double LastLapTyreWearRearRight2 { get; internal set; }

        public double LastLapTyreWearFrontLeft { get; internal set; }
        public double LastLapTyreWearFrontRight { get; internal set; }
        public double LastLapTyreWearRearLeft { get; internal set; }
        public double LastLapTyreWearRearRight { get; internal set; }

        public Queue<KeyValuePair<DateTime, double>> Acceleration { get; set; }
        public double Fuel_SnapValue { get; internal set; }
        public DateTime Fuel_Snaptime { get; internal set; }
        public double[] Fuel_SnapPosition { get; internal set; }

        public double SessionOdo { get; internal set; }
        public double StintOdo { get; internal set; }

        public double SessionMaxSpeed = 0;
        public double LapMaxSpeed = 0;

        public DateTime SessionStartDate { get; set; } = DateTime.Now;
        public Guid SessionId = Guid.NewGuid();
        public Guid LapId = Guid.NewGuid();

        public Dictionary<int, SectorHistoryEntry> SectorTimes { get; } = new Dictionary<int, SectorHistoryEntry>();
        public List<LapHistoryEntry> SessionLapHistory { get; } = new List<LapHistoryEntry>();

        public double? SelfSplitDelta { get; internal set; } = null;
        public double? BestSplitDelta { get; internal set; } = null;

        public string FakeCarName;
        public string FakeTrackName;

        /// <summary>
        /// Picks the fastest valid lap with a positive time, or null when no lap qualifies.
        /// </summary>
        public LapHistoryEntry GetSessionBestLap()
        {
            return SessionLapHistory.Where(i => i.IsValid && i.Laptime > TimeSpan.Zero).OrderBy(i => i.Laptime).FirstOrDefault();
        }

        /// <summary>
        /// Null, zero or negative times are dropped; a later time for the same index overwrites the
        /// earlier one.
        /// </summary>
        public void StoreStectorTime(int sindex, TimeSpan? time)
        {
            if (time != null && time > TimeSpan.Zero)
            {
                SectorTimes[sindex] = new SectorHistoryEntry()
                {
                    SectorIndex = sindex,
                    SectorTime = time.GetValueOrDefault()
                };
            }
        }

        /// <summary>
        /// Returns the time stored under the highest sector index, or zero when nothing is stored.
        /// </summary>
        internal TimeSpan GetLastSectorTime()
        {
            var lastsector = SectorTimes.Select(i => i.Value).OrderByDescending(i => i.SectorIndex).FirstOrDefault();
            return lastsector?.SectorTime ?? TimeSpan.Zero;
        }

        /// <summary>
        /// Lap history and sector times are left untouched here.
        /// </summary>
        public void ResetSessionId()
        {
            SessionId = Guid.NewGuid();
            SessionStartDate = DateTime.Now;
            SessionOdo = 0;
            StintOdo = 0;
        }

        /// <summary>
        /// Clears the lap history, session max speed, split deltas and both tyre-wear sets;
        /// SectorTimes and LapMaxSpeed keep their values.
        /// </summary>
        public void ResetLapSectors()
        {
            SessionLapHistory.Clear();

            SessionMaxSpeed = 0;
            SelfSplitDelta = null;
            BestSplitDelta = null;
            LastLapTyreWearFrontLeft2 = LastLapTyreWearFrontLeft = 0;
            LastLapTyreWearFrontRight2 = LastLapTyreWearFrontRight = 0;
            LastLapTyreWearRearLeft2 = LastLapTyreWearRearLeft = 0;
            LastLapTyreWearRearRight2 = LastLapTyreWearRearRight = 0;
        }

        /// <summary>
        /// Each valid lap contributes its split for this sector; laps lacking this or the previous
        /// sector drop out, and null means no lap qualified.
        /// </summary>
        internal TimeSpan? GetBestSectorTime(int sectorIndex)
        {
            var res = SessionLapHistory.Where(i => i.IsValid).Select(i => i.SectorDetails.GetSectorTime(sectorIndex, false)).Where(i => i != null).ToList();
            if (res.Any())
                return res.Min(i => i.Value);
            return null;
        }

        /// <summary>
        /// Example: sector 1 stored at 25 s and sector 2 at 60 s give a split of 35 s for index 2;
        /// the result is null when either needed entry is missing.
        /// </summary>
        internal TimeSpan? GetCurrentLapSectorSplit(int sectorIndex)
        {
            if (sectorIndex == 1 && SectorTimes.ContainsKey(1))
                return SectorTimes[1].SectorTime;
            else if (sectorIndex > 1 && SectorTimes.ContainsKey(sectorIndex) && SectorTimes.ContainsKey(sectorIndex - 1))
                return SectorTimes[sectorIndex].SectorTime - SectorTimes[sectorIndex - 1].SectorTime;
            return null;
        }
    }
}
