using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    /// <summary>
    /// Timing of one driver; times in seconds, speed in metres per second, state 1 when connected.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct DriverIPC
    {
        public int connectionId;

        /// <summary>
        /// Field order and each SizeConst fix the layout. A string is cut to SizeConst minus one
        /// characters, because the terminating null takes one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string name;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string team;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string number;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string boatClass;

        /// <summary>
        /// Marshalled as one byte, not as the default four-byte bool.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool isLocalPlayer;

        public int state;
        public int position;
        public int lap;
        public int currentSector;

        public float lapTime;
        public float lastLapTime;
        public float bestLapTime;
        public float gapLeader;
        public float normalizedDistance;
        public float speed;

        public Vec3IPC worldPosition;
    }
}
