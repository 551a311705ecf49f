namespace PibosoReader.Models.GPBikes
{
    /// <summary>
    /// Top level block mapped from shared memory; nested structs are embedded in place, so their
    /// sizes shift every later field.
    /// </summary>
    public struct SProxyData_t
    {
        public int m_iVersion;
        /// <summary>
        /// The manager treats 1 as paused and anything above 0 as in race.
        /// </summary>
        public int m_iState; // In Game, Menus, Paused(1)
        public SPluginsBikeEvent_t m_sEvent;
        public SPluginsBikeSession_t m_sSession;
        public SPluginsBikeLap_t m_sLap;
        public int m_iSplit;
        public SPluginsBikeSplit_t m_sSplit;
        public SPluginsBikeData_t m_sData;
        public float m_fTime;          // seconds, double in Fluid
        public float m_fPos;           // Distance point on track, Distance from start
        /// <summary>
        /// Read as seconds for the current lap time.
        /// </summary>
        public float m_fCurLapTime;     // Only this can tell when a lap is invalid.
    }
}
