namespace PibosoReader.Models.KRP
{
    /// <summary>
    /// Ends with a position field where the bike lap has a best time.
    /// </summary>
    public struct SPluginsKartLap_t
    {
        public int m_iLapNum;
        public int m_iInvalid;  // Invalid when over track limit or crash
        public int m_iLapTime;  // In ms = sessionTime -lastSplitsTime
        public int m_iPos;
    }
}
