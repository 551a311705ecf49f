// Stand-in for the outside library InSimDotNet (namespace InSimDotNet.Out): the OutGauge / OutSim
// packet data that LFSReader reads, decoded from the game's published OutGauge and OutSim layouts.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using InSimDotNet.Packets;

namespace InSimDotNet.Out
{
    /// <summary>Three floats, as OutSim sends them.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;

        public Vector(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    /// <summary>OutGauge flags (OG_xxx).</summary>
    [Flags]
    public enum OutGaugeFlags : ushort
    {
    }

    /// <summary>
    /// OutGauge dash lights (DL_xxx bits). LFS and BeamNG send the same bits; the LFS reader names
    /// them as LFS does, the BeamNG reader as BeamNG's documentation does, so both names are given.
    /// </summary>
    [Flags]
    public enum DashLightFlags : uint
    {
        PITSPEED = 1 << 3,
        TC = 1 << 4,
        SIGNAL_L = 1 << 5,
        SIGNAL_R = 1 << 6,
        SIGNAL_ANY = 1 << 7,
        ABS = 1 << 10,

        PIT_SPEED_LIMITER = PITSPEED,
        TRACTION_CONTROL_ACTIVE = TC,
        LEFT_TURN_SIGNAL = SIGNAL_L,
        RIGHT_TURN_SIGNAL = SIGNAL_R,
        HAZARDS = SIGNAL_ANY,
        ABS_ACTIVE = ABS,
    }

    /// <summary>
    /// One OutGauge packet: unsigned Time, char Car[4], word Flags, byte Gear, byte PLID, floats Speed,
    /// RPM, Turbo, EngTemp, Fuel, OilPressure, OilTemp, unsigned DashLights, ShowLights, floats
    /// Throttle, Brake, Clutch, char Display1[16], Display2[16], and an optional int ID (92 or 96 bytes).
    /// </summary>
    public class OutGaugeEventArgs : EventArgs
    {
        public const int MinSize = 92;

        public OutGaugeEventArgs(byte[] packet)
        {
            if (packet == null || packet.Length < MinSize)
                throw new ArgumentException("OutGauge packet too short", nameof(packet));
            using (var r = new BinaryReader(new MemoryStream(packet)))
            {
                Time = TimeSpan.FromMilliseconds(r.ReadUInt32());
                Car = Text(r.ReadBytes(4));
                Flags = (OutGaugeFlags)r.ReadUInt16();
                Gear = r.ReadByte();
                PLID = r.ReadByte();
                Speed = r.ReadSingle();
                RPM = r.ReadSingle();
                Turbo = r.ReadSingle();
                EngTemp = r.ReadSingle();
                Fuel = r.ReadSingle();
                OilPressure = r.ReadSingle();
                OilTemp = r.ReadSingle();
                DashLights = (DashLightFlags)r.ReadUInt32();
                ShowLights = (DashLightFlags)r.ReadUInt32();
                Throttle = r.ReadSingle();
                Brake = r.ReadSingle();
                Clutch = r.ReadSingle();
                Display1 = Text(r.ReadBytes(16));
                Display2 = Text(r.ReadBytes(16));
                if (packet.Length >= MinSize + 4)
                    ID = r.ReadInt32();
            }
        }

        internal static string Text(byte[] b)
        {
            var s = Encoding.ASCII.GetString(b);
            var i = s.IndexOf('\0');
            return i >= 0 ? s.Substring(0, i) : s;
        }

        public TimeSpan Time { get; private set; }
        public string Car { get; private set; }
        public OutGaugeFlags Flags { get; private set; }
        public byte Gear { get; private set; }
        public byte PLID { get; private set; }
        public float Speed { get; private set; }
        public float RPM { get; private set; }
        public float Turbo { get; private set; }
        public float EngTemp { get; private set; }
        public float Fuel { get; private set; }
        public float OilPressure { get; private set; }
        public float OilTemp { get; private set; }
        public DashLightFlags DashLights { get; private set; }
        public DashLightFlags ShowLights { get; private set; }
        public float Throttle { get; private set; }
        public float Brake { get; private set; }
        public float Clutch { get; private set; }
        public string Display1 { get; private set; }
        public string Display2 { get; private set; }
        public int ID { get; private set; }
    }

    /// <summary>
    /// One legacy OutSim packet: unsigned Time, Vector AngVel, floats Heading, Pitch, Roll, Vector
    /// Accel, Vector Vel, Vec Pos, and an optional int ID (64 or 68 bytes).
    /// </summary>
    public class OutSimEventArgs : EventArgs
    {
        public OutSimEventArgs(byte[] packet)
        {
            if (packet == null || packet.Length < 64)
                throw new ArgumentException("OutSim packet too short", nameof(packet));
            using (var r = new BinaryReader(new MemoryStream(packet)))
            {
                Time = TimeSpan.FromMilliseconds(r.ReadUInt32());
                AngVel = new Vector(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Heading = r.ReadSingle();
                Pitch = r.ReadSingle();
                Roll = r.ReadSingle();
                Accel = new Vector(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Vel = new Vector(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                Pos = new Vec(r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
                if (packet.Length >= 68)
                    ID = r.ReadInt32();
            }
        }

        public TimeSpan Time { get; private set; }
        public Vector AngVel { get; private set; }
        public float Heading { get; private set; }
        public float Pitch { get; private set; }
        public float Roll { get; private set; }
        public Vector Accel { get; private set; }
        public Vector Vel { get; private set; }
        public Vec Pos { get; private set; }
        public int ID { get; private set; }
    }
}
