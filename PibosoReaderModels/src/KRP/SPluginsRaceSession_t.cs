namespace PibosoReader.Models.KRP
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Race session block; both entry arrays are fixed at 50 slots regardless of the entry count.
    /// </summary>
    public struct SPluginsRaceSession_t
    {
        public int m_iSession;             // Session identifier, this is the condensed version of the semi-final, quarter-final, qual1, etc. IDs
        public int m_iSessionSeries;       // Identifier for the session itself within this session group
        public int m_iGroup1;              // Identifier for group level 1 (i.e. "Group B", "Division 2", "Women", "Mid-field", "Male amateurs", etc.)
        public int m_iGroup2;              // Identifier for sub-group level 2 (for extra group definition) (i.e. the next half of an elimination)
        public int m_iSessionState;        // 1 = Sub-Session times are racing/ On Track
        public int m_iSessionLength;       // time in milliseconds of session, if 0 then no text to be shown
        public int m_iSessionNumLaps;      // number of laps to complete in the session, if 0 then no text to be shown
        /// <summary>
        /// Only the first this many slots of the entry arrays hold entries.
        /// </summary>
        public int m_iNumEntries;          // amount of entries to race in this subsession
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        public int[] m_aiEntries;                 // indices into Raw.m_aCompetitors[] (sorted with current position first -> last)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
        public int[] m_aiGrid;                    // ditto (but sorted by grid position) (pole first -> last)
        public int m_iConditions;          // 1 = Dry, 0 = Rain
        public float m_fAirTemperature;                         // lt.deg.C
        public float m_fTrackTemperature;                       // lt.deg.C
    }
}
