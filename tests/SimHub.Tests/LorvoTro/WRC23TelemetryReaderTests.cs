using System.Runtime.InteropServices;
using System.Text;
using GameReaderCommon;
using GameReaderCommon.UDP;
using global::LorvoTro;
using global::LorvoTro.WRC23;
using Xunit;

namespace SimHub.Tests.LorvoTro
{
    /// <summary>
    /// Shares the loopback collection, so these tests do not run alongside the other reader tests.
    /// </summary>
    [Collection(LoopbackGame.Collection)]
    public class WRC23TelemetryReaderTests
    {
        private static T Datagram<T>(string code)
        {
            // The four-letter ASCII code in the first bytes identifies the kind of datagram.
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            Encoding.ASCII.GetBytes(code).CopyTo(bytes, 0);
            return bytes.ConvertToPacket<T>();
        }

        private static byte[] Bytes<T>(T packet) => PacketUtilities.ConvertPacketToByteArray(packet);

        private static WRC23SessionUpdate Update(float rpm)
        {
            var u = Datagram<WRC23SessionUpdate>("SESU");
            u.vehicle_engine_rpm_current = rpm;
            // Car heading along +X (90°), level, moving forward at 20 m/s.
            u.vehicle_forward_direction_x = 1;
            u.vehicle_left_direction_z = 1;
            u.vehicle_up_direction_y = 1;
            // The car faces +X, so this velocity is all forward: locally Z is 20 and X is 0.
            u.vehicle_velocity_x = 20;
            return u;
        }

        [Fact]
        public void SessionDatagramsBecomeTheSessionState()
        {
            var port = LoopbackGame.FreePort();
            using (var reader = new WRC23TelemetryReader(port))
            {
                // Lifecycle datagrams come on the next port, updates on the given one.
                var start = Datagram<WRC23SessionStart>("SESS");
                start.stage_length = 12500;
                // A session start alone leaves the state Idle; only updates make it Running.
                Assert.True(LoopbackGame.SendUntil(port + 1, () => reader.LatestData.SessionStart.stage_length == 12500, Bytes(start)));
                Assert.Equal(SessionState.Idle, reader.LatestData.LastSessionState);

                Assert.True(LoopbackGame.SendUntil(port, () => reader.LatestData.SessionUpdate.vehicle_engine_rpm_current == 6500, Bytes(Update(6500))));
                var data = reader.LatestData;
                Assert.Equal(SessionState.Running, data.LastSessionState);
                // A forward direction of (1, 0, 0) comes out as a yaw of 90 degrees.
                Assert.Equal(90, data.SessionUpdateYawPitchRoll.Yaw, 3);
                Assert.Equal(0, data.SessionUpdateYawPitchRoll.Pitch, 3);
                Assert.Equal(20, data.SessionUpdateLocalVelocity.Z, 3);
                Assert.Equal(0, data.SessionUpdateLocalVelocity.X, 3);
                Assert.True(reader.IsRunning);

                Assert.True(LoopbackGame.SendUntil(port + 1, () => reader.LatestData.LastSessionState == SessionState.Paused, Bytes(Datagram<WRC23SessionEvent>("SESP"))));

                // An update of another length is not this structure: it is dropped. The end of
                // stage sent after it on the same socket shows it has been handled.
                var longer = new byte[Marshal.SizeOf(typeof(WRC23SessionUpdate)) + 4];
                Bytes(Update(9000)).CopyTo(longer, 0);
                var end = Datagram<WRC23SessionEvent>("SESE");
                end.stage_current_time = 321.5f;
                Assert.True(LoopbackGame.SendUntil(port, () => reader.LatestData.SessionEnd.stage_current_time == 321.5f, longer, Bytes(end)));
                Assert.Equal(6500, reader.LatestData.SessionUpdate.vehicle_engine_rpm_current);
            }
        }
    }
}
