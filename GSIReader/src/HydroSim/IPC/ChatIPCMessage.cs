using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// The latest chat messages; the first messageCount entries are valid.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChatIPCMessage
    {
        public const int MaxMessages = 16;

        public int messageCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxMessages)]
        public ChatMessageIPC[] messages;
    }
}
