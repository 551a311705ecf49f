/*
 * Lays out live stage values packed without padding: a float, two ints and exactly 24 floats, so 4
 * + 8 + 96 = 108 bytes.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryGameplayStageLiveUpdateData
    {
        public float TimeLeft;
        public int LapsLeft;
        public int CurrentlyObservedCar;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public float[] BestSectors;
    }
}
