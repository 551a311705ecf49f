/*
 * Packs two one-byte flags at offsets 0 and 1 and an int at 4, skipping bytes 2–3; FTelemetryPoint
 * holds this 8-byte block at offset 0.
 */
using System.Runtime.InteropServices;

namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Explicit)]
    public struct FTelemetryPointExtraMetadata
    {
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bIsGamePaused;
        [FieldOffset(1)]
        [MarshalAs(UnmanagedType.I1)]
        public bool bIsUserInControl;
        [FieldOffset(4)]
        public int UpdateCounter;
    }
}
