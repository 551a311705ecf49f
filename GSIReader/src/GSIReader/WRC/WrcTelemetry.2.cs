/*
 * Sequential telemetry record: counters, gear, three-axis velocity and acceleration, engine RPM
 * values and four-element suspension arrays, each array inlined by its SizeConst.
 */
using System.Runtime.InteropServices;
namespace GSIReader.WRC
{
    public struct WrcTelemetry
    {
        public uint sequence_number;
        public uint version;
        public int gear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] velocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] acceleration;
        public int engine_idle_rpm;
        public int engine_max_rpm;
        public int engine_rpm;
        /// <summary>
        /// The three four-float arrays add 48 bytes, for 96 in total; every field is four bytes
        /// wide, so default packing leaves no gaps.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] suspension_travel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] suspension_position;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] unknown;
    }


}
