/*
 * Mirrors the event block of the KRP shared memory, embedded as m_sEvent in the KRP SProxyData_t.
 * Fields are marshalled in declaration order and every ByValArray has a fixed length (100 chars
 * for text, 2 floats for the temperature alarms), so a reordered or resized field would misplace
 * all later fields. Compared with the GP Bikes event block, it adds drive type, engine cooling and
 * a dash name, and carries no suspension travel or steer lock.
 */
namespace PibosoReader.Models.KRP
{
    using System.Runtime.InteropServices;

    public struct SPluginsKartEvent_t
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szDriverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szKartID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szKartName;
        public int m_iDriveType;                 // 0 = F, 1 = R, 2 = 4
        public int m_iNumberOfGears;
        public int m_iMaxRPM;                     // alias GearedRA, max rpm
        public int m_iLimiter;                     //conversion factor rpm - km/h;
        public int m_iShiftRPM;                     //conversion factor rpm - km/h;
        public int m_iEngineCooling;
        public float m_fEngineOptTemperature;                    // lt.deg.C
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] m_afEngineTemperatureAlarm;

        public float m_fMaxFuel;                                 // l
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szCategory;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szDash;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackName;
        public float m_fTrackLength;                            // through fastest racingline
        public int m_iType;                             // Practise, Qualify, Lone qualify, Race, Time Attack, etc.

    }
}
