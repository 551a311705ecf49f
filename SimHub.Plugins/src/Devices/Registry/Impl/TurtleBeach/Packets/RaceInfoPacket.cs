using System;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets
{
    /// <summary>
    /// The race-state packet, DataType 0x03, uses a byte-exact layout. The byte fields at 10-15
    /// push LapTime to 16.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RaceInfoPacket
    {
        [FieldOffset(0)]
        public PacketHeader Header;

        /// <summary>
        /// Type of session and race status
        /// </summary>
        [FieldOffset(10)]
        public byte Flags;

        /// <summary>
        /// Total number of laps in the race
        /// </summary>
        [FieldOffset(11)]
        public byte NumLaps;

        /// <summary>
        /// Player's current lap index
        /// </summary>
        [FieldOffset(12)]
        public byte CurrentLap;

        /// <summary>
        /// Player's completed laps from last to current
        /// </summary>
        [FieldOffset(13)]
        public byte CompletedLaps;

        /// <summary>
        /// Player's current race position (1-...)
        /// </summary>
        [FieldOffset(14)]
        public byte RacePosition;

        /// <summary>
        /// -100 (left) to 100 (right)
        /// </summary>
        [FieldOffset(15)]
        public sbyte DrivingLine;

        /// <summary>
        /// Seconds
        /// </summary>
        [FieldOffset(16)]
        public float LapTime;

        /// <summary>
        /// Seconds
        /// </summary>
        [FieldOffset(20)]
        public float LastLapTime;

        /// <summary>
        /// Seconds
        /// </summary>
        [FieldOffset(24)]
        public float BestLapTime;

        /// <summary>
        /// Meters/sec
        /// </summary>
        [FieldOffset(28)]
        public float VelocityX;

        /// <summary>
        /// Meters/sec
        /// </summary>
        [FieldOffset(32)]
        public float VelocityY;

        /// <summary>
        /// Meters/sec
        /// </summary>
        [FieldOffset(36)]
        public float VelocityZ;

        /// <summary>
        /// Meters/s/s
        /// </summary>
        [FieldOffset(40)]
        public float AccelerationX;

        /// <summary>
        /// Meters/s/s
        /// </summary>
        [FieldOffset(44)]
        public float AccelerationY;

        /// <summary>
        /// Meters/s/s
        /// </summary>
        [FieldOffset(48)]
        public float AccelerationZ;

        /// <summary>
        /// 0 (gear up) - 50 (gear down)
        /// </summary>
        [FieldOffset(52)]
        public byte ShiftIndicator;

        /// <summary>
        /// -100 (front) to 100 (back)
        /// </summary>
        [FieldOffset(53)]
        public float BrakeBias;

        /// <summary>
        /// Race flag state
        /// </summary>
        [FieldOffset(57)]
        public RaceFlag RaceFlag;

        /// <summary>
        /// The header declares Length 53, while the other two packets declare 52. Data fields are
        /// filled by the caller.
        /// </summary>
        public static RaceInfoPacket CreatePacket()
        {
            return new RaceInfoPacket()
            {
                Header = new PacketHeader()
                {
                    Header = 0x67,
                    Length = 53,
                    PacketType = 0xDA,
                    DataType = 0x03,
                    TimeStamp = (uint)DateTime.UtcNow.TimeOfDay.TotalMilliseconds
                }
            };
        }
    }
}
