using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// Session clock in seconds, the session kind (0 practice, 1 qualifying, 2 race) and the laps
    /// of the race.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SessionIPCMessage
    {
        public float time;
        public int currentSession;
        public uint totalLaps;
    }
}
