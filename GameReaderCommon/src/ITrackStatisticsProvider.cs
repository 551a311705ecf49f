/*
 * Supplies track length and best lap, and records each completed lap.
 */
using System.Collections.Generic;

namespace GameReaderCommon
{
    public interface ITrackStatisticsProvider
    {
        double GetTrackLength();

        double? GetAllTimeBestLap();

        /// <summary>
        /// data is passed by ref, so an implementation can replace the caller's GameData instance.
        /// </summary>
        void TrackNewLap(int completedLapNumber, bool testLap, ref GameData data, Dictionary<int, SectorHistoryEntry> sectorTimes);
    }
}
