/*
 * Packed chat record: a uint id, then ANSI name and message buffers of 128 and 1024 bytes, 1156
 * bytes total.
 */
using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct ChatMessageIPC
    {
        public uint id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string name;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string message;
    }
}
