/*
 * Holds exactly 24 car records inline, 24 × 268 = 6432 bytes when marshalled.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryEntryListUpdateData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public FRennsportAPIMemoryEntryListCarData[] Cars;
    }
}
