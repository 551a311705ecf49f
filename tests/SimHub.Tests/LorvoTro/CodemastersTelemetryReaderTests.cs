using System;
using System.IO;
using global::LorvoTro;
using Xunit;

namespace SimHub.Tests.LorvoTro
{
    [Collection(LoopbackGame.Collection)]
    public class CodemastersTelemetryReaderTests
    {
        private static byte[] Datagram(int floats, Action<float[]> fill)
        {
            var f = new float[floats];
            fill(f);
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // BinaryWriter writes each float as 4 little-endian bytes, so 80 floats make a
            // 320-byte datagram.
            foreach (var v in f) w.Write(v);
            return ms.ToArray();
        }

        [Fact]
        public void MotionDatagramIsDecodedAndMarkedWithTheGearNumbering()
        {
            var port = LoopbackGame.FreePort();
            using (var reader = new TelemetryReader<TelemetryPacket>(true, port))
            {
                // The long F1 datagram: its first 64 values are the common ones.
                var datagram = Datagram(80, f =>
                {
                    f[0] = 12.5f;   // time
                    f[7] = 25f;     // speed m/s
                    // The right vector's Y value comes back as Roll.
                    f[12] = 0.5f;   // right vector, Y
                    f[33] = 3;      // gear
                    f[37] = 5120;   // engine rpm
                    f[61] = 4000;   // track length
                    f[62] = 83.25f; // previous lap time
                    f[63] = 1500;   // max rpm
                });
                Assert.True(LoopbackGame.SendUntil(port, () => reader.LatestData != null, datagram));

                var p = reader.LatestData;
                Assert.Equal(12.5f, p.Time);
                Assert.Equal(25f, p.Speed);
                Assert.Equal(0.5f, p.Roll);
                Assert.Equal(5120f, p.EngineRevs);
                Assert.Equal(4000f, p.TrackLength);
                Assert.Equal(83.25f, p.PreviousLapTime);
                Assert.Equal(1500f, p.MaxRpm);
                // The reader was built with true, so the packet is marked with F1 gear numbering.
                Assert.True(p.IsF1Gearing);
                Assert.True(reader.IsRunning);
            }
        }

        [Theory]
        [InlineData(true, 0, "R")]
        [InlineData(true, 3, "2")]
        [InlineData(false, 10, "R")]
        [InlineData(false, 3, "3")]
        public void GearNumberingFollowsTheGame(bool f1, int gear, string shown)
        {
            var port = LoopbackGame.FreePort();
            using (var reader = new TelemetryReader<TelemetryPacket>(f1, port))
            {
                // F1 numbering puts reverse at 0 and shows one less (3 becomes "2"); otherwise
                // reverse is 10 and other gears show as sent.
                Assert.Equal(shown, reader.GetGear(gear, f1));
                // The RPM ratio is 1 for F1 numbering and 10 otherwise.
                Assert.Equal(f1 ? 1 : 10, reader.RPMRatio(f1));
            }
        }
    }
}
