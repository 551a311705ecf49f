using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// Three doubles with no padding, 24 bytes. Field order must match the sender.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vec3IPC
    {
        public double x;
        public double y;
        public double z;
    }
}
