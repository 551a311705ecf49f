namespace PibosoReader.Models.KRP
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Kart proxy block; unlike the bike one, splits are an array of four.
    /// </summary>
    public struct SProxyData_t
    {
        public int m_iVersion;
        public int m_iState; // In Game, Menus, Paused(1)
        public SPluginsKartEvent_t m_sEvent;
        public SPluginsKartSession_t m_sSession;
        public SPluginsKartLap_t m_sLap;
        public int m_iSplit;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public SPluginsKartSplit_t[] m_sSplit;
        public SPluginsKartData_t m_sData;
        public float m_fTime;          // seconds, double in Fluid
        public float m_fPos;           // Distance point on track, Distance from start
        public float m_fCurLapTime;     // Only this can tell when a lap is invalid.

        public int m_iLastLapMinRPM;
        public int m_iLastLapMaxRPM;
        public float m_fLastLapMinTemp;
        public float m_fLastLapMaxTemp;
        /// <summary>
        /// Stored as floats here, unlike the int millisecond lap time.
        /// </summary>
        public float m_bestLapTime;
        public float m_lastLapTime;

        public SPluginsRaceEvent_t m_sRaceEvent;
        public SPluginsRaceSessionState_t m_RaceSessionState;
        public SPluginsRaceSession_t m_RaceSession;
        public int RaceEntriesLoaded;

    }
}
