/*
 * Pairs a sector index with its recorded time.
 */
using System;

namespace GameReaderCommon
{
    public class SectorHistoryEntry
    {
        public int SectorIndex { get; internal set; }
        public TimeSpan SectorTime { get; internal set; }
    }
}
