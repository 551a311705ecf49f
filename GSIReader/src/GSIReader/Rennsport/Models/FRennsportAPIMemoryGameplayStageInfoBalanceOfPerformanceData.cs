/*
 * Lays out one balance record packed without padding: a 64-byte vehicle buffer, then four floats,
 * 80 bytes in all.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryGameplayStageInfoBalanceOfPerformanceData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] VehicleToBalance;
        public float AdditionalBalast;
        public float EnginePowerPct;
        public float DragPct;
        public float DownforcePct;
    }
}
