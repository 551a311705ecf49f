using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// Bit flags meant to be ORed into LapCrossing.flags.
    /// </summary>
    public enum eLapCrossingFlags
    {
        kCrossTimeInvalid = 0x0001,
        kCrossOffTrack = 0x0002,            // (NYI)
        kCrossPitted = 0x0004,              // (NYI)
        kCrossBlackFlag = 0x0008,           // (NYI)
    }

    /// <summary>
    /// crossedAt is a double, and with Pack = 1 the struct is 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapCrossing
    {
        public int carIdx;
        /// <summary>
        /// The lap just completed, not the one now being driven.
        /// </summary>
        public int lapNum;                  // index of lap just completed
        public int flags;
        public double crossedAt;            // crossing time in seconds (time of day)
    }
}
