/*
 * Lays out a motion packet with no padding: an unsigned packet id and a tick, then nine floats for
 * orientation, spin and acceleration, 44 bytes in all.
 */
using System.Runtime.InteropServices;
using GameReaderCommon;

namespace GSIReader.IL2.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MotionOutput
    {
        [DoNotExpose]
        public uint Packet_ID;

        public uint Tick;
        public float Yaw;
        public float Pitch;
        public float Roll;
        public float Spin_x;
        public float Spin_y;
        public float Spin_z;
        public float Acc_x;
        public float Acc_y;
        public float Acc_z;
    }
}
