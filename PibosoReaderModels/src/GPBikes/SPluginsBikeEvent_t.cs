/*
 * Mirrors the event block of the GP Bikes shared memory, held as m_sEvent inside SProxyData_t.
 * Marshalling follows declaration order, and the SizeConst values fix each inline array's length,
 * so reordering fields or changing a size would shift every field after it. Text fields sit in
 * 100-char buffers; GPBikesManager reads the bike and track names up to the first NUL, plus gear
 * count, max RPM, max fuel and track length.
 */
namespace PibosoReader.Models.GPBikes
{
    using System.Runtime.InteropServices;

    public struct SPluginsBikeEvent_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szRiderName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szBikeID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szBikeName;
        public int m_iNumberOfGears;
        public int m_iMaxRPM;                             // alias GearedRA, max rpm
        public int m_iLimiter;                     //conversion factor rpm - km/h;
        public int m_iShiftRPM;                     //conversion factor rpm - km/h;
        public float m_fEngineOptTemperature;                    // lt.deg.C
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] m_afEngineTemperatureAlarm;          // lt.deg.C
        public float m_fMaxFuel;                                 // l
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] m_afSuspMaxTravel;           // meters
        public float m_fSteerLock;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szCategory;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackName;
        public float m_fTrackLength;                            // through fastest racingline
        public int m_iType;                             // Practise, Qualify, Lone qualify, Race, Time Attack, etc.
    }
}
