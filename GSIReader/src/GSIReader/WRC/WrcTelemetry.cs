/*
 * Telemetry record with the default sequential struct layout. Every field is four bytes wide, so
 * no padding arises: 12 bytes of counters and gear, two 12-byte float triples, three ints and
 * three 16-byte float arrays, 96 bytes in all. The arrays are filled only through the marshaller,
 * for example Marshal.PtrToStructure.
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
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] suspension_travel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] suspension_position;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] unknown;
    }
}
