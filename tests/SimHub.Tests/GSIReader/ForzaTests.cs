using GSIReader.ForzaMotorsport7;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    public class ForzaTests
    {
        private static FM8Packet Racing()
        {
            return new FM8Packet
            {
                IsRaceOn = 1,
                EngineMaxRpm = 8000,
                CurrentEngineRpm = 5200,
                Speed = 50,
                Gear = 3,
                HandBrake = 255,
                TireWearRearRight = 0.25f,
                TrackOrdinal = 12
            };
        }

        [Fact]
        public void DatagramFromTheGameBecomesThePacket()
        {
            var port = GameLink.FreeUdpPort();
            var datagram = GameLink.Pack(Racing());
            // 331 bytes is the packed size of FM8Packet.
            Assert.Equal(331, datagram.Length);

            // The length FM8Manager.GetNewReader gives its reader.
            using (var reader = new ForzaReader<FM8Packet>(port, 331))
            {
                // The datagram is resent until the reader reports running, which it does only
                // after accepting a datagram.
                var received = GameLink.WaitFor(() => GameLink.Send(port, datagram), () => reader.IsRunning);

                Assert.True(received);
                var packet = reader.LatestData;
                Assert.Equal(5200, packet.CurrentEngineRpm);
                Assert.Equal(50, packet.Speed);
                Assert.Equal(3, packet.Gear);
                Assert.Equal(255, packet.HandBrake);
                Assert.Equal(0.25f, packet.TireWearRearRight);
                Assert.Equal(12, packet.TrackOrdinal);
            }
        }

        [Fact]
        public void DatagramOfAnotherLayoutIsDropped()
        {
            var port = GameLink.FreeUdpPort();
            // A Motorsport 7 sized datagram (311 bytes) on the Motorsport (2023) port.
            var datagram = GameLink.Pack(Racing(), 311);

            // The reader is built for 331 bytes, so a 311-byte datagram must never mark it
            // running.
            using (var reader = new ForzaReader<FM8Packet>(port, 331))
            {
                // The one-second limit keeps the expected timeout short.
                var received = GameLink.WaitFor(() => GameLink.Send(port, datagram), () => reader.IsRunning, 1000);

                Assert.False(received);
            }
        }

        [Fact]
        public void Motorsport7DashFieldsSitAfterTheWholeCommonBlock()
        {
            // FM7 wire layout: 232 bytes of common data, then the dash block starting with the
            // position (X, Y, Z) and the speed in m/s.
            var datagram = new byte[311];
            // IsRaceOn is an int at offset 0 of the common block.
            System.BitConverter.GetBytes(1).CopyTo(datagram, 0);
            // The speed sits 12 bytes into the dash block, after the X, Y, Z floats: 232 + 12 =
            // 244.
            System.BitConverter.GetBytes(42.5f).CopyTo(datagram, 232 + 12);
            datagram[232 + 75] = 4; // gear

            using (var reader = new ForzaReader<FM7Packet>(GameLink.FreeUdpPort(), 311))
            {
                var packet = reader.Convert(datagram);

                Assert.Equal(1, packet.GetCommon().IsRaceOn);
                Assert.Equal(42.5f, packet.GetDash().Speed);
                Assert.Equal(4, packet.GetDash().Gear);
            }
        }
    }
}
