/*
 * Records one finished lap: validity, number, ids, timings against previous bests, fuel, top speed
 * and sector details. The setters are internal, so only code in this assembly fills them in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GameReaderCommon
{
    public class LapHistoryEntry
    {
        public bool IsValid { get; internal set; }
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
        /// <summary>
        /// Defaults to an empty read-only list, so sector lookups on a lap without sectors return
        /// null instead of failing.
        /// </summary>
        public ReadOnlyCollection<SectorHistoryEntry> SectorDetails { get; internal set; } = new List<SectorHistoryEntry>().AsReadOnly();
        public Guid SessionId { get; internal set; }

        /// <summary>
        /// Gives the sector's own duration rather than the time since lap start.
        /// </summary>
        internal TimeSpan? GetSectorTime(int sectorIndex)
        {
            return SectorDetails.GetSectorTime(sectorIndex, false);
        }
    }
}
