/*
 * Reads a sector's time from history entries whose times run from lap start, optionally as that
 * sector alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameReaderCommon
{
    public static class SectorExtensions
    {
        public static TimeSpan? GetSectorTime(this IEnumerable<SectorHistoryEntry> SectorDetails, int sectoridx, bool includePreviousSectorsTime)
        {
            var v = SectorDetails.FirstOrDefault(i => i.SectorIndex == sectoridx)?.SectorTime;

            // From sector 2 on, the single-sector time is this entry minus the previous one, e.g.
            // 62.0 s minus 30.5 s gives 31.5 s, and null if the previous entry is absent.
            if (!includePreviousSectorsTime && v.HasValue && sectoridx > 1)
            {
                var prevSector = SectorDetails.FirstOrDefault(i => i.SectorIndex == sectoridx - 1);

                if (prevSector != null)
                    return v - prevSector.SectorTime;

                return null;
            }

            return v;
        }
    }
}
