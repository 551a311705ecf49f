using InSimDotNet.Out;
using InSimDotNet.Packets;
using System.Runtime.InteropServices;

namespace LFSReader.LFS
{
    /// <summary>
    /// The game's OutSim packet with all options on ("OutSim Opts 1ff", as LFSManagerInstaller
    /// writes): header "LFST", ID, time, main, inputs, drive, distance, four wheels, extra 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OutSimPack2
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Header;
        public int ID;
        public uint Time;
        public OutSimMain OSMain;
        public OutSimInputs OSInputs;
        /// <summary>
        /// The three spare bytes after Gear keep the following floats at the offsets the game
        /// writes.
        /// </summary>
        public byte Gear;
        public byte Sp1;
        public byte Sp2;
        public byte Sp3;
        public float EngineAngVel;
        public float MaxTorqueAtVel;
        public float CurrentLapDist;
        public float IndexedDistance;
        /// <summary>
        /// Exactly four wheels are marshaled. Changing SizeConst moves SteerTorque and Spare.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public OutSimWheel[] OSWheels;
        public float SteerTorque;
        public float Spare;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OutSimMain
    {
        public Vector AngVel;
        public float Heading;
        public float Pitch;
        public float Roll;
        public Vector Accel;
        public Vector Vel;
        public Vec Pos;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OutSimInputs
    {
        public float Throttle;
        public float Brake;
        public float InputSteer;
        public float Clutch;
        public float Handbrake;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OutSimWheel
    {
        public float SuspDeflect;
        public float Steer;
        public float XForce;
        public float YForce;
        public float VerticalLoad;
        public float AngVel;
        public float LeanRelToRoad;
        /// <summary>
        /// These four bytes fill one 4-byte slot before SlipRatio.
        /// </summary>
        public byte AirTemp;
        public byte SlipFraction;
        public byte Touching;
        public byte Sp3;
        public float SlipRatio;
        public float TanSlipAngle;
    }
}
