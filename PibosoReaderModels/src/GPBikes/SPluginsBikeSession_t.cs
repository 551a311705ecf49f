namespace PibosoReader.Models.GPBikes
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native session block; the setup name buffer is fixed at 100 chars.
    /// </summary>
    public struct SPluginsBikeSession_t
    {
        public int m_iSession;             // 0 = testday, 1 = practice, 2 = qualify, 3 = race, 4 = hotlap, 5 = timeattack, etc.
        public int m_iConditions;          // 1 = Dry, 0 = Rain
        public float m_fAirTemperature;                         // lt.deg.C
        public float m_fTrackTemperature;                       // lt.deg.C
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szSetupFileName;            // setup file name
    }
}
