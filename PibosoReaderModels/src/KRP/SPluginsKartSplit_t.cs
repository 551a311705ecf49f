namespace PibosoReader.Models.KRP
{
    /// <summary>
    /// Four of these sit in an array inside the kart proxy data.
    /// </summary>
    public struct SPluginsKartSplit_t
    {
        public int m_iSplit;               // segment
        public int m_iSplitTime;           // Split Time, ms milliseconds
        public int m_iBestDiff;
    }
}
