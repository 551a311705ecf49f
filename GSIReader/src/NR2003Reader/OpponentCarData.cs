using System.Runtime.InteropServices;

namespace NR2003Reader
{
    /// <summary>
    /// Compared with ChassisData, this carries fewer vectors and names the car by carIdx.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OpponentCarData
    {
        public int carIdx;
        public float trkPct;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] r;                                   // position [x, y, z]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] v;                                   // velocity [x, y, z] in the range of -327 to 327
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] q;                                   // global pitch rotation [x, y, z] in the range of -1.0 to 1.0
    }
}
