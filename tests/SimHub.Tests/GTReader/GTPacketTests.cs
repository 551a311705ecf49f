using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading;
using GameReaderCommon.UDP;
using GTReader;
using Xunit;

namespace SimHub.Tests.GTReader
{
    [CollectionDefinition(nameof(GTPacketTests), DisableParallelization = true)]
    public class GTPacketTestsCollection
    {
    }

    /// <summary>
    /// Runs alone: the UDP reader receives on its own thread and the heartbeat thread sends every two seconds.
    /// </summary>
    [Collection(nameof(GTPacketTests))]
    public class GTPacketTests
    {
        private static byte[] Hex(string s) => Enumerable.Range(0, s.Length / 2).Select(i => System.Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();

        /// <summary>What the console does: Salsa20 with the nonce from the value it leaves in clear at 0x40.</summary>
        private static byte[] Encrypt(byte[] plain, byte[] key, uint mask, uint nonceValue)
        {
            var iv = BitConverter.GetBytes(nonceValue ^ mask).Concat(BitConverter.GetBytes(nonceValue)).ToArray();
            var cipher = new Salsa20CryptoTransform(key, iv).TransformFinalBlock(plain, 0, plain.Length);
            Array.Copy(BitConverter.GetBytes(nonceValue), 0, cipher, 0x40, 4);
            return cipher;
        }

        private static T Zero<T>() => PacketUtilities.ConvertToPacket<T>(new byte[Marshal.SizeOf(typeof(T))]);

        [Fact]
        public void Salsa20KeyStreamMatchesThePublishedVector()
        {
            // eSTREAM Salsa20/20, 256-bit key set 1 vector 0: key 80 00 .. 00, nonce 0.
            var key = new byte[32];
            key[0] = 0x80;
            var stream = new Salsa20CryptoTransform(key, new byte[8]).TransformFinalBlock(new byte[64], 0, 64);
            Assert.Equal(Hex("E3BE8FDD8BECA2E3EA8EF9475B29A6E7003951E1097A5C38D23B7A5FAD9F6844B22C97559E2723C7CBBD3FE4FC8D9A0744652A83E72A9C461876AF4D7EF1A117"), stream);
        }

        private static int FreePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void GT7EncryptedDatagramIsDecryptedAndParsedByTheLatestReader()
        {
            var packet = Zero<GT7LatestPacket>();
            packet.Magic = GT7LatestDecrypt.GT7Magic;
            packet.SpeedMPS = 50f;
            packet.EngineRPM = 6500f;
            packet.GearData = 0x43;
            packet.PacketId = 1000;
            packet.Wheel_RevPerSecond = new[] { 20f, 20f, 25f, 25f };
            packet.Tire_TireRadius = new[] { 0.3f, 0.3f, 0.3f, 0.3f };
            packet.sway = 1.5f;
            // 'B' format: the packet ends after surge (0x13C bytes).
            var plain = PacketUtilities.ConvertPacketToByteArray(packet).Take(0x13C).ToArray();
            var datagram = Encrypt(plain, GTDecrypt.GT7Key, 0xDEADBEEF, 0x12345678);

            int port = FreePort();
            using (var reader = new GT7LatestReader(port, FreePort(), GT7PollVersion.VersionB, IPAddress.Loopback))
            using (var console = new UdpClient())
            {
                // A datagram no known format decrypts is dropped.
                console.Send(new byte[0x13C], 0x13C, new IPEndPoint(IPAddress.Loopback, port));
                console.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
                for (int i = 0; i < 250 && reader.LatestData.Magic == 0; i++) Thread.Sleep(20);

                var data = reader.LatestData;
                Assert.Equal(GT7LatestDecrypt.GT7Magic, data.Magic);
                Assert.Equal("B", data.detectedPacketVersion);
                Assert.False(data.HasPacketC());
                Assert.Equal(50f, data.SpeedMPS);
                Assert.Equal(6500f, data.EngineRPM);
                Assert.Equal(3, data.CurrentGear);
                Assert.Equal(4, data.SuggestedGear);
                Assert.Equal(1.5f, data.sway);
                Assert.Equal(3.6 * 25 * 0.3, data.Wheel_Speed[2], 3);
            }
        }

        [Fact]
        public void GTSportPacketDecryptsWithItsKeyAndGuessesLapTimeFromPacketIds()
        {
            var packet = Zero<GTPacket>();
            packet.Magic = 0x47375330;
            packet.SpeedMPS = 20f;
            packet.LapCount = 2;
            packet.Velocity = new Vector3(0, 0, 20f);
            packet.Rotation = new Vector3(0, 0, 0);
            packet.RelativeOrientationToNorth = 1f;
            var decrypt = new GTDecrypt();

            GTPacket Receive(int id, int timeOfDay)
            {
                packet.PacketId = id;
                packet.TimeOfDayProgression = timeOfDay;
                // The GT Sport packet is 0x128 bytes, shorter than GTPacket with its computed values.
                var plain = PacketUtilities.ConvertPacketToByteArray(packet).Take(0x128).ToArray();
                return decrypt.ToPacket(decrypt.Decrypt(Encrypt(plain, GTDecrypt.GTSportKey, 0xDEADBEAF, (uint)(0x1000 + id)), GTVersion.GTSport));
            }

            var first = Receive(100, 5000);
            Assert.Equal(0x47375330, first.Magic);
            Assert.Equal(TimeSpan.Zero, first.GuessedLapTime);
            for (int id = 101; id <= 160; id++) Receive(id, 5000 + id);
            var later = Receive(161, 5161);
            Assert.Equal(20f, later.SpeedMPS);
            Assert.Equal(61 / 60.0, later.GuessedLapTime.TotalSeconds, 2);

            // The wrong key gives no valid packet.
            var plainWrong = PacketUtilities.ConvertPacketToByteArray(packet).Take(0x128).ToArray();
            var wrong = decrypt.Decrypt(Encrypt(plainWrong, GTDecrypt.GT7Key, 0xDEADBEAF, 7), GTVersion.GTSport);
            Assert.NotEqual(0x47375330, BitConverter.ToInt32(wrong, 0));
        }
    }
}
