namespace PibosoReader.Models.GPBikes
{
    /// <summary>
    /// Native split block, read in place inside the proxy data.
    /// </summary>
    public struct SPluginsBikeSplit_t
    {
        public int m_iSplit;               // segment
        public int m_iSplitTime;           // Split Time, ms milliseconds
        public int m_iBestDiff;
    }
}
