/*
 * Second car-telemetry packet, built on the same header scheme as CarInfoPacket but with DataType
 * 0x02. A flags byte at offset 10 is followed by twelve back-to-back floats filling offsets 11 to
 * 58: four brake temperatures, four suspension positions, the car position triple and Delta.
 */
using System;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct CarInfoPacketContinued
    {
        [FieldOffset(0)]
        public PacketHeader Header;

        [FieldOffset(10)]
        public byte Flags;

        [FieldOffset(11)]
        public float BrakeTemperatureFrontLeft;

        [FieldOffset(15)]
        public float BrakeTemperatureFrontRight;

        [FieldOffset(19)]
        public float BrakeTemperatureRearLeft;

        [FieldOffset(23)]
        public float BrakeTemperatureRearRight;

        [FieldOffset(27)]
        public float SuspensionPositionFrontLeft;

        [FieldOffset(31)]
        public float SuspensionPositionFrontRight;

        [FieldOffset(35)]
        public float SuspensionPositionRearLeft;

        [FieldOffset(39)]
        public float SuspensionPositionRearRight;

        [FieldOffset(43)]
        public float CarPositionX;
        [FieldOffset(47)]
        public float CarPositionY;
        [FieldOffset(51)]
        public float CarPositionZ;

        /// <summary>
        /// Delta between player current position and best time, in seconds
        /// </summary>
        [FieldOffset(55)]
        public float Delta;
        public static CarInfoPacketContinued CreateCarInfo()
        {
            // Only the header is set. Length equals CarInfoPacket's 52, and TimeStamp is
            // milliseconds since UTC midnight.
            return new CarInfoPacketContinued()
            {
                Header = new PacketHeader()
                {
                    Header = 0x67,
                    Length = 52,
                    PacketType = 0xDA,
                    DataType = 0x02,
                    TimeStamp = (uint)DateTime.UtcNow.TimeOfDay.TotalMilliseconds

                }
            };
        }
    }
}
