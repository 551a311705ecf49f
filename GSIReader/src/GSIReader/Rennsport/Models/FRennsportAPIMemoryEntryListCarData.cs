/*
 * Lays out one entry-list car record packed without padding: a 4-byte car number, then byte
 * buffers of 64, 64, 64, 4, 4 and 64, for 268 bytes in all.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryEntryListCarData
    {
        public int CarNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] UserId;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] FirstName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] LastName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ShortName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Nationality;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Team;
    }
}
