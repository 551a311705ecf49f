namespace PibosoReader.Models.KRP
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Adds a session series field between session and conditions, so it is not layout compatible
    /// with the bike session.
    /// </summary>
    public struct SPluginsKartSession_t
    {
        public int m_iSession;             // 0 = testday, 1 = practice, 2 = qualify, 3 = race, 4 = hotlap, 5 = timeattack, etc.
        public int m_iSessionSeries;
        public int m_iConditions;          // 1 = Dry, 0 = Rain
        public float m_fAirTemperature;                         // lt.deg.C
        public float m_fTrackTemperature;                       // lt.deg.C
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szSetupFileName;            // setup file name
    }
}
