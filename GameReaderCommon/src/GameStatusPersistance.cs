/*
 * Holds the player's session and lap state: session and lap ids, odometers, max speeds, tyre wear,
 * a fuel snapshot, motion filters, the current lap's sector data and the list of completed laps.
 * The query methods read SessionLapHistory and SectorTimes. They pick the best valid lap, the best
 * time for a sector across valid laps, and the last sector time, which falls back to the last lap
 * time. ResetSessionId and ResetLapSectors clear separate groups of fields, and neither calls the
 * other.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace GameReaderCommon
{
    /// <summary>
    /// One sector boundary reached during a lap, kept as a split time.
    /// </summary>
    public class SectorSplitEntry
    {
        [JsonProperty]
        public int SectorIndex { get; internal set; }
        [JsonProperty]
        public TimeSpan SplitTime { get; internal set; }
        /// <summary>
        /// A computed millisecond copy of SplitTime, written out by Json.NET next to it.
        /// </summary>
        [JsonProperty]
        public double SplitTimeMS => SplitTime.TotalMilliseconds;
    }
    public class SectorHistoryEntry
    {
        [JsonProperty]
        public int SectorIndex { get; internal set; }
        [JsonProperty]
        public TimeSpan SectorTime { get; internal set; }
        [JsonProperty]
        public double SectorTimeMS => SectorTime.TotalMilliseconds;
    }

    /// <summary>
    /// One completed lap with its sector breakdown and the best-time and fuel figures recorded with
    /// it.
    /// </summary>
    public class LapHistoryEntry
    {
        public bool IsValid { get; internal set; }
        /// <summary>
        /// Starts as an empty read-only list, so sector lookups have a collection even when no
        /// sectors were recorded.
        /// </summary>
        public ReadOnlyCollection<SectorHistoryEntry> SectorDetails { get; internal set; } = new List<SectorHistoryEntry>().AsReadOnly();
        public int LapNumber { get; internal set; }
        public Guid LapId { get; internal set; }
        public DateTime RecordedAt { get; internal set; }
        public TimeSpan Laptime { get; internal set; }
        public TimeSpan NewBestLaptime { get; internal set; }
        public TimeSpan PreviousBestLaptime { get; internal set; }
        public double LapDeltaVsPreviousSessionBest { get; internal set; }
        public double FuelAtLapEnd { get; internal set; }
        public TimeSpan PreviousSimHubAllTimeBest { get; internal set; }
        public TimeSpan NewSimHubAllTimeBest { get; internal set; }
        public double LapDeltaVsPreviousAllTimeBest { get; internal set; }
        public double LapMaxSpeed { get; internal set; }
        public Guid SessionId { get; internal set; }
        /// <summary>
        /// The time of this sector alone, without the time of the sectors before it.
        /// </summary>
        internal TimeSpan? GetSectorTime(int sectorIndex)
        {
            return SectorDetails.GetSectorTime(sectorIndex, false);
        }
    }

    public class GameStatusPersistance
    {
        /// <summary>
        /// A new id is created for each instance and again in ResetSessionId.
        /// </summary>
        public Guid SessionId = Guid.NewGuid();
        public Guid LapId = Guid.NewGuid();

        public string FakeCarName;
        public string FakeTrackName;
        /// <summary>
        /// Local time, reset by ResetSessionId.
        /// </summary>
        public DateTime SessionStartDate { get; set; } = DateTime.Now;
        public double SessionMaxSpeed;
        public double LapMaxSpeed;

        public double LastLapTyreWearFrontLeft2 { get; internal set; }
        public double LastLapTyreWearFrontRight2 { get; internal set; }
        public double LastLapTyreWearRearLeft2 { get; internal set; }
        public double LastLapTyreWearRearRight2 { get; internal set; }
        public double LastLapTyreWearFrontLeft { get; internal set; }
        public double LastLapTyreWearFrontRight { get; internal set; }
        public double LastLapTyreWearRearLeft { get; internal set; }
        public double LastLapTyreWearRearRight { get; internal set; }
        /// <summary>
        /// No queue is created here, so the property stays null until something assigns it.
        /// </summary>
        public Queue<KeyValuePair<DateTime, double>> Acceleration { get; set; }
        public double Fuel_SnapValue { get; internal set; }
        public DateTime Fuel_Snaptime { get; internal set; }
        public double[] Fuel_SnapPosition { get; internal set; }
        public double SessionOdo { get; internal set; }
        public double StintOdo { get; internal set; }

        public void ResetSessionId()
        {
            SessionId = Guid.NewGuid();
            SessionStartDate = DateTime.Now;
            SessionOdo = 0;
            StintOdo = 0;
            // Fresh filter and sanitizer instances keep motion state from the previous session
            // from carrying over.
            angularRateFilter = new AngularRateFilter(8);
            angularRateFilterSanitized = new AngularRateFilter(8);
            MotionSanitizer = new MotionSanitizer();
        }
        public void ResetLapSectors()
        {
            // After this, GetSessionBestLap and GetBestSectorTime return null until new laps are
            // added. LapMaxSpeed is not reset here.
            SessionLapHistory.Clear();
            SessionMaxSpeed = 0;
            LastLapTyreWearFrontLeft2 = LastLapTyreWearFrontLeft = 0;
            LastLapTyreWearFrontRight2 = LastLapTyreWearFrontRight = 0;
            LastLapTyreWearRearLeft2 = LastLapTyreWearRearLeft = 0;
            LastLapTyreWearRearRight2 = LastLapTyreWearRearRight = 0;
        }
        public LapHistoryEntry GetSessionBestLap()
        {
            // Skips invalid and zero-time laps. OrderBy is stable, so on a tie the earlier lap
            // wins. Returns null if no lap qualifies.
            return SessionLapHistory.Where(i => i.IsValid && i.Laptime > TimeSpan.Zero).OrderBy(i => i.Laptime).FirstOrDefault();
        }
        public void StoreStectorTime(int sindex, TimeSpan? time)
        {
            SectorTimes.StoreStectorTime(sindex, time);
        }
        /// <summary>
        /// A get-only property, so the same SectorTimes instance serves the whole object's life,
        /// and GetCurrentLapSectorSplit reads it.
        /// </summary>
        public SectorTimes SectorTimes { get; } = new SectorTimes();
        public AngularRateFilter angularRateFilter = new AngularRateFilter(8);
        public AngularRateFilter angularRateFilterSanitized = new AngularRateFilter(8);
        public MotionSanitizer MotionSanitizer = new MotionSanitizer();

        public List<LapHistoryEntry> SessionLapHistory { get; } = new List<LapHistoryEntry>();

        internal TimeSpan GetLastSectorTime()
        {
            // Orders by descending SectorIndex, so the highest-index stored sector is the one taken.
            var lastSectorTime = SectorTimes.Data.Select(i => i.Value).OrderByDescending(i => i.SectorIndex).FirstOrDefault()?.SectorTime;
            // Returns Zero when no sector is stored, and GetLastSectorTimeAnyLap treats that as
            // missing.
            return lastSectorTime ?? TimeSpan.Zero;
        }

        internal TimeSpan? GetBestSectorTime(int sectorIndex)
        {
            // Skips invalid laps and laps without that sector. For example, valid laps with 31.2 s
            // and 30.8 s give 30.8 s.
            var bestTimes = SessionLapHistory.Where(i => i.IsValid).Select(i => i.SectorDetails.GetSectorTime(sectorIndex, false)).Where(i => i != null).ToList();
            if (bestTimes.Any())
            {
                return bestTimes.Min(i => i.Value);
            }
            return null;
        }

        internal TimeSpan? GetCurrentLapSectorSplit(int sectorIndex)
        {
            return SectorTimes.GetSectorSplit(sectorIndex);
        }

        internal TimeSpan GetLastSectorTimeAnyLap()
        {
            var lastSectorTime = GetLastSectorTime();
            if (lastSectorTime == TimeSpan.Zero)
            {
                // Falls back to the full time of the last recorded lap, or Zero if there are no
                // laps. A stored sector time of exactly zero also takes this path.
                return SessionLapHistory.LastOrDefault()?.Laptime ?? TimeSpan.Zero;
            }
            return lastSectorTime;
        }
    }
}
