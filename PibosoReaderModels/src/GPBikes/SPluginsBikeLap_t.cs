namespace PibosoReader.Models.GPBikes
{

    /// <summary>
    /// Native lap block; field order fixes the layout.
    /// </summary>
    public struct SPluginsBikeLap_t
    {
        public int m_iLapNum;
        public int m_iInvalid;  // Invalid when over track limit or crash
        /// <summary>
        /// Read as milliseconds for both last lap and best lap.
        /// </summary>
        public int m_iLapTime;  // In ms = sessionTime -lastSplitsTime
        public int m_iBest;     // This is always best possible. Old button, saved
    }
}
