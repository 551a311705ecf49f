using System.IO;
using GSIReader.IL2;
using Xunit;

namespace SimHub.Tests.GSIReader
{
    /// <summary>
    /// The flight game stands in as the telemetry datagrams it sends: message id, size, tick, the
    /// indicators, then the events.
    /// </summary>
    public class IL2Tests
    {
        /// <summary>
        /// Builds a telemetry datagram: a uint message id, a ushort size (left 0), and a uint tick.
        /// Then comes the indicator count, with an optional ENG_RPM indicator (ushort id, byte
        /// count, one float per engine), then the event count and the raw event bytes.
        /// </summary>
        private static byte[] Telemetry(float[] engineRpms, params byte[][] events)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(1409286401u); w.Write((ushort)0); w.Write(1u);
                w.Write((byte)(engineRpms == null ? 0 : 1));
                if (engineRpms != null)
                {
                    w.Write((ushort)0); w.Write((byte)engineRpms.Length); // ENG_RPM
                    foreach (var rpm in engineRpms) w.Write(rpm);
                }
                w.Write((byte)events.Length);
                foreach (var e in events) w.Write(e);
                return ms.ToArray();
            }
        }

        [Fact]
        public void AnEventTheReaderDoesNotDecodeIsSkippedByItsSize()
        {
            var port = GameLink.FreeUdpPort();
            using (var reader = new IL2Reader(port))
            {
                // An event id the reader has no case for, with a four-byte payload, then gun 0 firing.
                var packet = Telemetry(null, new byte[] { 20, 0, 4, 0, 0, 0, 0 }, new byte[] { 9, 0, 1, 0 });

                // An event is a ushort id, a byte size and that many payload bytes. Id 20 carries
                // 4 bytes (7 in all) and must be skipped by that size, so that the gun event (id
                // 9, size 1, gun 0) after it still counts.
                Assert.True(GameLink.WaitFor(() => GameLink.Send(port, packet), () => reader.LatestCommitedData.GunInfos[0].FireCounter > 0));
            }
        }

        [Fact]
        public void AnEngineNoLongerReportedIsNoLongerInstalled()
        {
            var port = GameLink.FreeUdpPort();
            using (var reader = new IL2Reader(port))
            {
                // Two engines are reported first, then only one. Engine 1 must drop to not
                // installed while engine 0 stays installed.
                Assert.True(GameLink.WaitFor(() => GameLink.Send(port, Telemetry(new[] { 2000f, 2100f })), () => reader.LatestCommitedData.Engines[1].IsInstalled));
                Assert.True(GameLink.WaitFor(() => GameLink.Send(port, Telemetry(new[] { 1900f })), () => !reader.LatestCommitedData.Engines[1].IsInstalled));
                Assert.True(reader.LatestCommitedData.Engines[0].IsInstalled);
            }
        }
    }
}
