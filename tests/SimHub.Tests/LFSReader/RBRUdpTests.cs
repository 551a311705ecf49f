using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using GameReaderCommon;
using GameReaderCommon.UDP;
using LFSReader;
using LFSReader.RBRUdp;
using Xunit;

namespace SimHub.Tests.LFSReader
{
    // Loopback tests run one after another, so that their waits do not hold several threads.
    [Collection("Loopback")]
    public class RBRUdpTests
    {
        [Fact]
        public void NgpTelemetryDatagramGivesWheelsInHostOrder()
        {
            // Suspension block: 5 floats, an int, damper (2 floats), brake disk (3), tyre (4 floats,
            // a uint, 8 segments of 2 floats).
            const int suspension = 4 * (5 + 1 + 2 + 3 + 4 + 1 + 16);
            // 24 floats: 96 bytes before the four suspension blocks of 128 bytes each.
            const int carHead = 4 * (8 + 6 + 6 + 4);
            // 4 + 20 + 32 + 96 + 512 = 664 bytes.
            var size = 4 + 4 * 5 + 4 * 8 + carHead + 4 * suspension;
            Assert.Equal(size, Marshal.SizeOf(typeof(TelemetryData)));

            var packet = new byte[size];
            var w = new BinaryWriter(new MemoryStream(packet));
            w.Write(77u);
            // Car data starts at byte 56; skipping 8 + 6 floats reaches the accelerations at byte
            // 112.
            w.Seek(4 + 4 * 5 + 4 * 8 + 4 * 8 + 4 * 6, SeekOrigin.Begin);
            w.Write(0.5f); w.Write(-0.25f); w.Write(1.5f);    // accelerations surge, sway, heave
            for (var s = 0; s < 4; s++)
            {
                var at = 4 + 4 * 5 + 4 * 8 + carHead + s * suspension;
                // Float 7 of a block: 5 floats and the int come first, then the damper's second
                // float.
                w.Seek(at + 4 * 7, SeekOrigin.Begin);
                w.Write(0.1f * (s + 1));                      // damper.pistonVelocity
                // Float 9: the second of the brake disk's three.
                w.Seek(at + 4 * 9, SeekOrigin.Begin);
                w.Write(300f + s);                            // brakeDisk.temperature
                // Float 11: the first tyre float.
                w.Seek(at + 4 * 11, SeekOrigin.Begin);
                w.Write(200000f + s);                         // tire.pressure
                // Segments start at float 16, after the tyre's 4 floats and uint.
                w.Seek(at + 4 * 16, SeekOrigin.Begin);
                for (var seg = 0; seg < 8; seg++)
                {
                    w.Write(80f);                             // segment temperature
                    // Four segments at 0.2 and four at 0.4 average to the 0.3 wear checked below.
                    w.Write(seg < 4 ? 0.2f : 0.4f);           // segment wear
                }
            }

            var port = Loopback.FreeUdpPort();
            using (var reader = new BinaryUDPReader<TelemetryData>(port))
            {
                // totalSteps 77 marks this datagram as received.
                Assert.True(Loopback.SendUntil(port, packet, () => reader.LatestData.totalSteps == 77));
                var car = reader.LatestData.car;
                Assert.Equal(-0.25f, car.accelerations.sway);
                Assert.Equal(1.5f, car.accelerations.heave);
                // The blocks run LF, RF, LB, RB: block 1 holds 200001 for RF, block 2 holds 302
                // for LB, block 3 holds 0.4 for the last wheel.
                var wheels = car.GetSuspensions();
                Assert.Equal(0.1f, wheels[0].damper.pistonVelocity, 5);   // left front
                Assert.Equal(0.4f, wheels[3].damper.pistonVelocity, 5);   // right back
                Assert.Equal(302f, car.suspensionLB.wheel.brakeDisk.temperature);
                Assert.Equal(200001f, car.suspensionRF.wheel.tire.pressure);
                Assert.Equal(0.3, car.suspensionLF.wheel.tire.GetWear(), 5);
            }

            // The sample the NGP reader starts from has every segment array in place.
            object sample = default(TelemetryData);
            // The sample is boxed and passed by ref, so the filled value is read back by unboxing
            // sample.
            SharedMemoryHelper.FillSharedMemory(ref sample);
            Assert.Equal(0, ((TelemetryData)sample).car.suspensionRB.wheel.tire.GetWear());
        }

        [Fact]
        public void ChangingTheNgpPortStopsListeningOnTheOldPort()
        {
            var first = Loopback.FreeUdpPort();
            var manager = new RBRNGPManager();
            using (var sink = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                try
                {
                    // The forward target is added while the first port is open; after the switch
                    // nothing sent to that port may reach the sink.
                    manager.UDPPort = first;
                    manager.UDPForwardTargets.Add((IPEndPoint)sink.Client.LocalEndPoint);
                    manager.UDPPort = Loopback.FreeUdpPort();
                    Loopback.Send(first, new byte[8]);
                    // Nothing arrives to wait for, so a fixed pause stands in for a condition.
                    System.Threading.Thread.Sleep(300);
                    Assert.Equal(0, sink.Available);
                }
                finally
                {
                    // Exit runs even on failure, so the port is released for other tests.
                    manager.Exit();
                }
            }
        }
    }
}
