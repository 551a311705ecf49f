using System.Runtime.InteropServices;

namespace NR2003Reader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChassisData
    {
        /// <summary>
        /// A fraction of one lap, so 0.5 means halfway round.
        /// </summary>
        public float trkPct;                                // 0.0 to 1.0
        /// <summary>
        /// Each vector is three inline floats; arrays of another length fail to marshal back out.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] r;                                   // position [x, y, z]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] v;                                   // velocity [x, y, z]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] q;                                   // global pitch rotation [x, y, z]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] w;                                   // global yaw rotation [x, y, z]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] N;                                   // global roll rotation [x, y, z]
        /// <summary>
        /// Two values, horizontal first and vertical second.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] H;                                   // Horizontal and Vertical G [-1.0 to 1.0]
        public float steerT;                                // -1.0 to 1.0
    }
}
