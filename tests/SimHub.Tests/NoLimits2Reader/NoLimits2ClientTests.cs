using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NoLimits2Reader;
using Xunit;

namespace SimHub.Tests.NoLimits2Reader
{
    /// <summary>
    /// Disabling parallelization keeps these tests from running alongside others.
    /// </summary>
    [CollectionDefinition(nameof(NoLimits2ClientTests), DisableParallelization = true)]
    public class NoLimits2ClientTestsCollection
    {
    }

    /// <summary>
    /// Runs alone: the client polls on a long-running task and waits a second before connecting.
    /// </summary>
    [Collection(nameof(NoLimits2ClientTests))]
    public class NoLimits2ClientTests
    {
        /// <summary>The simulator's telemetry reply: 86 bytes, big-endian, 'N' ... 'L'.</summary>
        private static byte[] Reply(ushort messageType, uint frame, float speed, int stateFlags)
        {
            // Byte 0 is 'N' and byte 85 is 'L'; the client's End field must read the 'L'.
            var b = new byte[86];
            // BitConverter writes the machine's byte order; reversing it gives big-endian on a
            // little-endian machine.
            void Put(int offset, byte[] v) { Array.Reverse(v); Array.Copy(v, 0, b, offset, v.Length); }
            b[0] = (byte)'N';
            Put(1, BitConverter.GetBytes(messageType));
            Put(7, BitConverter.GetBytes((ushort)76));
            Put(9, BitConverter.GetBytes(stateFlags));
            Put(13, BitConverter.GetBytes(frame));
            Put(41, BitConverter.GetBytes(speed));
            b[85] = (byte)'L';
            return b;
        }

        [Fact]
        public void TelemetryRepliesAreDecodedAndOnlyNewerFramesReplaceTheLastOne()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            int answered = 0;
            var done = new ManualResetEventSlim();
            var simulator = Task.Run(() =>
            {
                using (var socket = listener.AcceptTcpClient())
                {
                    var stream = socket.GetStream();
                    var request = new byte[10];
                    for (int n = 0; n < 20; n++)
                    {
                        int read = 0;
                        // Each request is exactly 10 bytes and may arrive in pieces. A zero read
                        // means the client has closed, which ends the simulator.
                        while (read < 10) { int r = stream.Read(request, read, 10 - read); if (r == 0) return; read += r; }
                        // First the frame 5 reply, then an older frame and another message type.
                        var reply = n == 0 ? Reply(6, 5, 20f, 1) : n % 2 == 1 ? Reply(6, 3, 99f, 1) : Reply(2, 9, 77f, 1);
                        stream.Write(reply, 0, reply.Length);
                        answered++;
                    }
                    done.Wait(5000);
                }
            });

            using (var client = new NoLimits2Client(port))
            {
                // Waits up to 300 × 20 ms = 6 s for all 20 replies, then 50 ms more for the last
                // one to be decoded.
                for (int i = 0; i < 300 && answered < 20; i++) Thread.Sleep(20);
                Thread.Sleep(50);
                Assert.True(client.Connected);
                Assert.Equal(20f, client.LastData.Speed);
                Assert.Equal(5u, client.LastData.CurrentRenderedFrameNumber);
                Assert.Equal(1, client.LastData.StateFlags);
                Assert.Equal((byte)'L', client.LastData.End);
                // The simulator holds the socket open until the assertions are done.
                done.Set();
            }
            listener.Stop();
        }

        [Fact]
        public void AReplySplitIntoTwoSegmentsIsDecodedWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            int answered = 0;
            var done = new ManualResetEventSlim();
            var simulator = Task.Run(() =>
            {
                using (var socket = listener.AcceptTcpClient())
                {
                    // NoDelay sends the 40-byte first part on its own instead of merging it with
                    // the rest.
                    socket.NoDelay = true;
                    var stream = socket.GetStream();
                    var request = new byte[10];
                    // Frames 1 to 5 only increase, so each reply replaces the one before.
                    for (uint n = 1; n <= 5; n++)
                    {
                        int read = 0;
                        while (read < 10) { int r = stream.Read(request, read, 10 - read); if (r == 0) return; read += r; }
                        // Each reply goes out in two writes, 40 bytes and then the other 46.
                        var reply = Reply(6, n, 20f, 1);
                        stream.Write(reply, 0, 40);
                        // The pause makes the client receive a partial reply before the rest.
                        Thread.Sleep(50);
                        stream.Write(reply, 40, 46);
                        answered++;
                    }
                    done.Wait(5000);
                }
            });

            using (var client = new NoLimits2Client(port))
            {
                for (int i = 0; i < 300 && answered < 5; i++) Thread.Sleep(20);
                Thread.Sleep(50);
                Assert.Equal(20f, client.LastData.Speed);
                Assert.Equal((byte)'L', client.LastData.End);
                done.Set();
            }
            listener.Stop();
        }
    }
}
