/*
 * Lays out stage info packed without padding: byte buffers of 128, 64 and 64, then exactly 24
 * balance records of 80 bytes each, so 256 + 1920 = 2176 bytes when marshalled.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryGameplayStageInfoUpdateData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] ContestName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] GameplayStageName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Track;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public FRennsportAPIMemoryGameplayStageInfoBalanceOfPerformanceData[] BalanceOfPerformanceData;
    }
}
