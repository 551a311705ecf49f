/*
 * Packed layouts for a car setup: four per-corner records, front and rear axle settings, then
 * wedge, gearing, brake bias, steering and fuel. Pack = 1 removes all padding, so the record is
 * 196 bytes: 112 for corners, 20 each for front and rear, and 44 for the remaining floats.
 */
using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// Seven four-byte fields give 28 bytes per corner; bump and rebound are ints rather than
    /// floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CornerSetup
    {
        public float pressure;                              // (psi)
        public float spring;                                // lbs/in
        public float camber;                                // (degrees)
        public int bump;
        public int rebound;
        public float rideHeight;
        public float weight;
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FrontSetup
    {
        public float barDiam;
        public float toeOut;                                // (inches)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] caster;                              // left, right (degrees)
        public float grilleTape;                            // (inches squared)
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RearSetup
    {
        public float barDiam;
        public float toeOut;                                // (inches)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] trackBar;                            // left, right (degrees)
        public float spoiler;                               // (inches)
    }
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarSetup
    {
        /// <summary>
        /// Must hold exactly four CornerSetup entries, in the order noted, or marshalling fails on
        /// the length mismatch.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public CornerSetup[] corner;                        // left front, right front, left rear, right rear
        public float wedge;                                 // (inches)
        public FrontSetup front;
        public RearSetup rear;
        /// <summary>
        /// Six ratios take 24 bytes; the array needs exactly six elements to marshal.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public float[] gearRatio;                           // 1st to 6th
        public float diffRatio;                             // X:1
        public float brakeBias;                             // % front
        public float steerRatio;                            // deprecated
        public float fuel;                                  // % full
    }
}
