/*
 * Single-byte record; I1 keeps the pause bool one byte wide.
 */
using System.Runtime.InteropServices;

namespace NR2003Reader
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GameIsPaused
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool paused;
    }
}
