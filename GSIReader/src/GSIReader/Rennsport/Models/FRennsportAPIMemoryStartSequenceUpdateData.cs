/*
 * Carries a single packed int, the start-light countdown, 4 bytes in all.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FRennsportAPIMemoryStartSequenceUpdateData
    {
        public int StartLightCountdown;
    }
}
