/*
 * Packed course sector record: two Vec3IPC positions, an int index and two one-byte flags.
 */
using System;
using System.Runtime.InteropServices;

namespace HydroSim.IPC
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CourseSectorIPC
    {
        public Vec3IPC innerPosition;
        public Vec3IPC outerPosition;
        public int index;

        /// <summary>
        /// U1 makes each bool one byte rather than the default four-byte BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool isStartFinish;

        [MarshalAs(UnmanagedType.U1)]
        public bool isOneMinute;
    }
}
