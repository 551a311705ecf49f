using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// The clients watching the session; the first spectatorCount entries are valid.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SpectatorsIPCMessage
    {
        public const int MaxSpectators = 32;

        public int spectatorCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSpectators)]
        public SpectatorIPC[] spectators;
    }
}
