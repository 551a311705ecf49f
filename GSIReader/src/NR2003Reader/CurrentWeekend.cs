using System.Runtime.InteropServices;

namespace NR2003Reader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CurrentWeekend
    {
        /// <summary>
        /// False while still connecting, so the strings after it may not be set yet.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool atTrack;                                // at track or connecting
        /// <summary>
        /// Inline text with 64 characters reserved, terminator included.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string track;
        public float trackLength;                           // meters 
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string sessions;                             // comma-delimited (practice = p1p2p3, qualify = rolling, lone, open, race = timed or laps)
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string options;                              // comma-delimited setup selections (f_stcar, f_setupoptions)
    }
}
