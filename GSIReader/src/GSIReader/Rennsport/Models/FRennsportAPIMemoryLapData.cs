/*
 * A lap time followed by exactly nine sector floats, 40 bytes when packed.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryLapData
    {
        public float Time;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public float[] Sectors;
    }
}
