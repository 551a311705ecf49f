namespace PibosoReader.Models.KRP
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Race event block with fixed 100 char name buffers.
    /// </summary>
    public struct SPluginsRaceEvent_t
    {
        public int m_iType;            // Practise, Qualify, Race, Warmup, etc.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szName;         // ID of the event (Series, Group, Session, Division)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public char[] m_szTrackName;     // ID of the location of the event (track, map, level, etc.)
        public float m_fTrackLength;            // through fastest racingline
    }
}
