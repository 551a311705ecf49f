// Stand-in for the outside library InSimDotNet (namespace InSimDotNet.Packets): the InSim packets
// that LFSReader sends and reads, in the game's published InSim layouts (Size byte = size / 4).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace InSimDotNet.Packets
{
    /// <summary>Three ints, as OutSim and InSim send positions (1/65536 m).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Vec
    {
        public int X;
        public int Y;
        public int Z;

        public Vec(int x, int y, int z) { X = x; Y = y; Z = z; }
    }

    public enum PacketType : byte
    {
        ISP_NONE = 0, ISP_ISI = 1, ISP_VER = 2, ISP_TINY = 3, ISP_SMALL = 4, ISP_STA = 5,
        ISP_RST = 17, ISP_NPL = 21, ISP_LAP = 24, ISP_SPX = 25, ISP_FIN = 34,
    }

    public enum TinyType : byte
    {
        NONE = 0, VER = 1, CLOSE = 2, PING = 3, REPLY = 4, VTC = 5, SCP = 6, SST = 7, GTH = 8, MPE = 9,
        ISM = 10, REN = 11, CLR = 12, NCN = 13, NPL = 14, RES = 15, NLP = 16, MCI = 17, REO = 18,
        RST = 19, AXI = 20, AXC = 21, RIP = 22, NCI = 23, ALC = 24, AXM = 25, SLC = 26,
    }

    /// <summary>A packet the client can send.</summary>
    public interface ISendable
    {
        byte[] GetBuffer();
    }

    /// <summary>A packet the client decodes from the bytes it receives.</summary>
    public abstract class InSimPacket
    {
        public byte ReqI { get; set; }

        /// <summary>
        /// Reads the field as plain ASCII up to the first zero byte, or whole if there is none.
        /// InSimDotNet decodes such strings through its LFS encoding, which turns the game's
        /// code-page escapes into characters, so names with non-ASCII characters come out
        /// differently in this stub.
        /// </summary>
        internal static string Text(BinaryReader r, int count)
        {
            var s = Encoding.ASCII.GetString(r.ReadBytes(count));
            var i = s.IndexOf('\0');
            return i >= 0 ? s.Substring(0, i) : s;
        }

        /// <summary>Reads the fields after Size and Type.</summary>
        internal abstract void Read(BinaryReader r);
    }

    /// <summary>IS_TINY (4 bytes): Size, Type, ReqI, SubT.</summary>
    public class IS_TINY : InSimPacket, ISendable
    {
        public TinyType SubT { get; set; }

        public byte[] GetBuffer() => new byte[] { 1, (byte)PacketType.ISP_TINY, ReqI, (byte)SubT };

        internal override void Read(BinaryReader r)
        {
            ReqI = r.ReadByte();
            SubT = (TinyType)r.ReadByte();
        }
    }

    /// <summary>IS_ISI (44 bytes): the InSim init packet.</summary>
    public class IS_ISI : InSimPacket, ISendable
    {
        public ushort UDPPort { get; set; }
        public ushort Flags { get; set; }
        public byte InSimVer { get; set; } = 9;
        public char Prefix { get; set; }
        public ushort Interval { get; set; }
        public string Admin { get; set; }
        public string IName { get; set; }

        public byte[] GetBuffer()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)(44 / 4)); w.Write((byte)PacketType.ISP_ISI); w.Write(ReqI); w.Write((byte)0);
            w.Write(UDPPort); w.Write(Flags); w.Write(InSimVer); w.Write((byte)Prefix); w.Write(Interval);
            w.Write(Fixed(Admin, 16)); w.Write(Fixed(IName, 16));
            return ms.ToArray();
        }

        private static byte[] Fixed(string s, int size)
        {
            var b = new byte[size];
            var src = Encoding.ASCII.GetBytes(s ?? string.Empty);
            Array.Copy(src, b, Math.Min(src.Length, size - 1));
            return b;
        }

        internal override void Read(BinaryReader r) => throw new NotSupportedException();
    }

    /// <summary>IS_STA (28 bytes): state.</summary>
    public class IS_STA : InSimPacket
    {
        public float ReplaySpeed { get; set; }
        public ushort Flags { get; set; }
        public byte InGameCam { get; set; }
        public byte ViewPLID { get; set; }
        public byte NumP { get; set; }
        public byte NumConns { get; set; }
        public byte NumFinished { get; set; }
        public byte RaceInProg { get; set; }
        public byte QualMins { get; set; }
        public byte RaceLaps { get; set; }
        public byte ServerStatus { get; set; }
        public string Track { get; set; }
        public byte Weather { get; set; }
        public byte Wind { get; set; }

        internal override void Read(BinaryReader r)
        {
            ReqI = r.ReadByte(); r.ReadByte();
            ReplaySpeed = r.ReadSingle(); Flags = r.ReadUInt16(); InGameCam = r.ReadByte(); ViewPLID = r.ReadByte();
            NumP = r.ReadByte(); NumConns = r.ReadByte(); NumFinished = r.ReadByte(); RaceInProg = r.ReadByte();
            QualMins = r.ReadByte(); RaceLaps = r.ReadByte(); r.ReadByte(); ServerStatus = r.ReadByte();
            Track = Text(r, 6); Weather = r.ReadByte(); Wind = r.ReadByte();
        }
    }

    /// <summary>IS_LAP (20 bytes): a lap time.</summary>
    public class IS_LAP : InSimPacket
    {
        public byte PLID { get; set; }
        public TimeSpan LTime { get; set; }
        public TimeSpan ETime { get; set; }
        public ushort LapsDone { get; set; }
        public ushort Flags { get; set; }
        public byte Penalty { get; set; }
        public byte NumStops { get; set; }
        public byte Fuel200 { get; set; }

        internal override void Read(BinaryReader r)
        {
            ReqI = r.ReadByte(); PLID = r.ReadByte();
            LTime = TimeSpan.FromMilliseconds(r.ReadUInt32()); ETime = TimeSpan.FromMilliseconds(r.ReadUInt32());
            LapsDone = r.ReadUInt16(); Flags = r.ReadUInt16(); r.ReadByte();
            Penalty = r.ReadByte(); NumStops = r.ReadByte(); Fuel200 = r.ReadByte();
        }
    }

    /// <summary>IS_SPX (16 bytes): a split time.</summary>
    public class IS_SPX : InSimPacket
    {
        public byte PLID { get; set; }
        public TimeSpan STime { get; set; }
        public TimeSpan ETime { get; set; }
        public byte Split { get; set; }
        public byte Penalty { get; set; }
        public byte NumStops { get; set; }
        public byte Fuel200 { get; set; }

        internal override void Read(BinaryReader r)
        {
            ReqI = r.ReadByte(); PLID = r.ReadByte();
            STime = TimeSpan.FromMilliseconds(r.ReadUInt32()); ETime = TimeSpan.FromMilliseconds(r.ReadUInt32());
            Split = r.ReadByte(); Penalty = r.ReadByte(); NumStops = r.ReadByte(); Fuel200 = r.ReadByte();
        }
    }

    /// <summary>IS_NPL (76 bytes): a player joins the race.</summary>
    public class IS_NPL : InSimPacket
    {
        public byte PLID { get; set; }
        public byte UCID { get; set; }
        public byte PType { get; set; }
        public ushort Flags { get; set; }
        public string PName { get; set; }
        public string Plate { get; set; }
        public string CName { get; set; }
        public string SName { get; set; }
        public byte[] Tyres { get; set; }
        public byte H_Mass { get; set; }
        public byte H_TRes { get; set; }
        public byte Model { get; set; }
        public byte Pass { get; set; }
        public byte NumP { get; set; }
        public byte Fuel { get; set; }

        internal override void Read(BinaryReader r)
        {
            ReqI = r.ReadByte(); PLID = r.ReadByte();
            UCID = r.ReadByte(); PType = r.ReadByte(); Flags = r.ReadUInt16();
            PName = Text(r, 24); Plate = Text(r, 8); CName = Text(r, 4); SName = Text(r, 16);
            Tyres = r.ReadBytes(4); H_Mass = r.ReadByte(); H_TRes = r.ReadByte(); Model = r.ReadByte(); Pass = r.ReadByte();
            r.ReadBytes(5); NumP = r.ReadByte(); r.ReadByte(); Fuel = r.ReadByte();
        }
    }

    /// <summary>IS_RST (28 bytes): race start / restart.</summary>
    public class IS_RST : InSimPacket
    {
        public byte RaceLaps { get; set; }
        public byte QualMins { get; set; }
        public byte NumP { get; set; }
        public byte Timing { get; set; }
        public string Track { get; set; }
        public byte Weather { get; set; }
        public byte Wind { get; set; }
        public ushort Flags { get; set; }
        public ushort NumNodes { get; set; }
        public ushort Finish { get; set; }
        public ushort Split1 { get; set; }
        public ushort Split2 { get; set; }
        public ushort Split3 { get; set; }

        internal override void Read(BinaryReader r)
        {
            ReqI = r.ReadByte(); r.ReadByte();
            RaceLaps = r.ReadByte(); QualMins = r.ReadByte(); NumP = r.ReadByte(); Timing = r.ReadByte();
            Track = Text(r, 6); Weather = r.ReadByte(); Wind = r.ReadByte(); Flags = r.ReadUInt16();
            NumNodes = r.ReadUInt16(); Finish = r.ReadUInt16(); Split1 = r.ReadUInt16(); Split2 = r.ReadUInt16(); Split3 = r.ReadUInt16();
        }
    }

    /// <summary>IS_FIN (20 bytes): a player finished.</summary>
    public class IS_FIN : InSimPacket
    {
        public byte PLID { get; set; }
        public TimeSpan TTime { get; set; }
        public TimeSpan BTime { get; set; }
        public byte NumStops { get; set; }
        public byte Confirm { get; set; }
        public ushort LapsDone { get; set; }
        public ushort Flags { get; set; }

        internal override void Read(BinaryReader r)
        {
            ReqI = r.ReadByte(); PLID = r.ReadByte();
            TTime = TimeSpan.FromMilliseconds(r.ReadUInt32()); BTime = TimeSpan.FromMilliseconds(r.ReadUInt32());
            r.ReadByte(); NumStops = r.ReadByte(); Confirm = r.ReadByte(); r.ReadByte();
            LapsDone = r.ReadUInt16(); Flags = r.ReadUInt16();
        }
    }
}
