using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// Timing of every driver; the first driverCount entries are valid.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TimingIPCMessage
    {
        public const int MaxDrivers = 32;

        public int driverCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxDrivers)]
        public DriverIPC[] drivers;
    }
}
