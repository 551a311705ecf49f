/*
 * Lays out a penalty as two fixed 64-byte buffers, reason then name, 128 bytes with no padding.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryPenaltyData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PenaltyReason;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PenaltyName;
    }
}
