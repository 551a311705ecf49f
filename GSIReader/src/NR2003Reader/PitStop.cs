/*
 * Pit stop layout: four per-corner tire entries, then wedge, grille tape, track bar and fuel, all
 * packed with no padding.
 */
using System.Runtime.InteropServices;

namespace NR2003Reader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireChange
    {
        /// <summary>
        /// I1 makes the flag one byte, so each TireChange is 5 bytes and the tire array 20.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool changed;                                // (NYI)
        public float pressure;                              // (NYI)
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PitStop
    {
        /// <summary>
        /// Must hold exactly four entries when marshalled; the whole struct comes to 40 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public TireChange[] tire;                           // left front, right front, left rear, right rear
        public float wedge;                                 // (NYI)
        public float grilleTape;                            // (NYI)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] trackBar;                            // left, right (NYI)
        public float fuel;                                  // (NYI)
    }
}
