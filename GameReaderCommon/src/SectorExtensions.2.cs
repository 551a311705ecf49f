/*
 * Reads a sector time from a lap's sector list, treating stored times as cumulative from lap
 * start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameReaderCommon
{
    public static class SectorExtensions
    {
        /// <summary>
        /// Example: sector 3 at 90 s and sector 2 at 60 s give 30 s unless previous time is
        /// included. Sector 1 is returned as stored; the result is null if the sector, or when
        /// split, its predecessor, is missing.
        /// </summary>
        public static TimeSpan? GetSectorTime(this IEnumerable<SectorHistoryEntry> SectorDetails, int sectoridx, bool includePreviousSectorsTime)
        {
            TimeSpan? Sectortime = SectorDetails.FirstOrDefault(i => i.SectorIndex == sectoridx)?.SectorTime;
            if (!includePreviousSectorsTime && Sectortime != null && sectoridx > 1)
            {
                var prevsectortime = SectorDetails.FirstOrDefault(i => i.SectorIndex == sectoridx - 1)?.SectorTime;
                if (prevsectortime != null)
                {
                    return Sectortime - prevsectortime.Value;
                }
                return null;
            }
            return Sectortime;
        }
    }
}
