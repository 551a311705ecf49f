namespace PibosoReader.Models.KRP
{
    /// <summary>
    /// Four ints; order fixes the native layout.
    /// </summary>
    public struct SPluginsRaceSessionState_t
    {
        public int m_iSession;             // I.e. Q1, Q2, Q3
        public int m_iSessionSeries;       // I.e. Semi-final 1, Grand-final 1
        public int m_iSessionState;        // 2 = Race Start Sequence
        public int m_iSessionLength;       // time in milliseconds of session, if 0 then no text to be shown
    }
}
