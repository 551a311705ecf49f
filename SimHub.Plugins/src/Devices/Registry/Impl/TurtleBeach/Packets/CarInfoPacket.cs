/*
 * Binary layout of the first car-telemetry packet. Pack = 1 with explicit offsets puts each field
 * straight after the previous one with no alignment padding, so ushorts and floats sit at odd
 * offsets such as 11 and 17. Data fields span offsets 10 to 59. CreateCarInfo sets only the header
 * and leaves every data field zero. TurtleBeachV1Device takes a value from
 * PacketFactories.GetCarInfoPacket and turns it into bytes with
 * Converters.ConvertPacketToByteArray before sending.
 */
using System;
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct CarInfoPacket
    {
        /// <summary>
        /// Data fields begin at offset 10, after the header.
        /// </summary>
        [FieldOffset(0)]
        public PacketHeader Header;

        /// <summary>
        /// 1 if racing, 0 if in view menus
        /// </summary>
        [FieldOffset(10)]
        public byte IsRaceOn;

        /// <summary>
        /// Three consecutive two-byte RPM values at offsets 11, 13 and 15.
        /// </summary>
        [FieldOffset(11)]
        public ushort MaxEngineRPM;

        [FieldOffset(13)]
        public ushort IdleEngineRPM;

        [FieldOffset(15)]
        public ushort EngineRPM;

        [FieldOffset(17)]
        public float Speed;

        /// <summary>
        /// Current gear 1-9
        /// </summary>
        [FieldOffset(21)]
        public byte Gear;

        /// <summary>
        /// Percent full (0-100)
        /// </summary>
        [FieldOffset(22)]
        public byte FuelPct;

        /// <summary>
        /// Percent full (0-100)
        /// </summary>
        [FieldOffset(23)]
        public byte BatteryPct;




        /// <summary>
        /// Celsius
        /// </summary>
        [FieldOffset(24)]
        public float TyreTemperatureFrontLeft;

        /// <summary>
        /// Celsius
        /// </summary>
        [FieldOffset(28)]
        public float TyreTemperatureFrontRight;

        /// <summary>
        /// Celsius
        /// </summary>
        [FieldOffset(32)]
        public float TyreTemperatureRearLeft;

        /// <summary>
        /// Celsius
        /// </summary>
        [FieldOffset(36)]
        public float TyreTemperatureRearRight;

        /// <summary>
        /// PSI
        /// </summary>
        [FieldOffset(40)]
        public float TyrePressureFrontLeft;

        /// <summary>
        /// PSI
        /// </summary>
        [FieldOffset(44)]
        public float TyrePressureFrontRight;

        /// <summary>
        /// PSI
        /// </summary>
        [FieldOffset(48)]
        public float TyrePressureRearLeft;

        /// <summary>
        /// PSI
        /// </summary>
        [FieldOffset(52)]
        public float TyrePressureRearRight;

        /// <summary>
        /// Four single bytes close the layout at offsets 56 to 59.
        /// </summary>
        [FieldOffset(56)]
        public byte TyreTempBlueGreen;

        [FieldOffset(57)]
        public byte TyreTempGreenRed;

        [FieldOffset(58)]
        public byte BrakeTempBlueGreen;

        [FieldOffset(59)]
        public byte BrakeTempGreenRed;



        public static CarInfoPacket CreateCarInfo()
        {
            // DataType 0x01 marks this packet, while CarInfoPacketContinued uses 0x02 and
            // RaceInfoPacket 0x03 with the same Header and PacketType. TimeStamp is milliseconds
            // since UTC midnight truncated to uint, so at 12:00:00.500 it is 43,200,500 and it
            // restarts from 0 each day.
            return new CarInfoPacket()
            {
                Header = new PacketHeader()
                {
                    Header = 0x67,
                    Length = 52,
                    PacketType = 0xDA,
                    DataType = 0x01,
                    TimeStamp = (uint)DateTime.UtcNow.TimeOfDay.TotalMilliseconds
                   
                }
            };
        }
    }
}
