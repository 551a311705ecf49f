/*
 * Ten-byte packet header laid out by explicit offsets: six single-byte fields fill offsets 0 to 5,
 * and a 32-bit timestamp follows at offset 6.
 */
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets
{
    [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 10)]
    public struct PacketHeader
    {
        [FieldOffset(0)]
        public byte Header;

        [FieldOffset(1)]
        public byte Flags;

        [FieldOffset(2)]
        public byte Seq;

        /// <summary>
        /// A single byte, so the value it holds can be at most 255.
        /// </summary>
        [FieldOffset(3)]
        public byte Length;

        [FieldOffset(4)]
        public byte PacketType;

        [FieldOffset(5)]
        public byte DataType;

        /// <summary>
        /// This uint fills offsets 6 to 9 and ends exactly at the declared Size of 10; with Pack =
        /// 1 it sits unaligned and is read in the machine's byte order.
        /// </summary>
        [FieldOffset(6)]
        public uint TimeStamp;
    }
}
