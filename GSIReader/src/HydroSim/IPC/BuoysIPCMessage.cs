using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// The course buoys block; nothing of it is read yet.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BuoysIPCMessage
    {
    }
}
