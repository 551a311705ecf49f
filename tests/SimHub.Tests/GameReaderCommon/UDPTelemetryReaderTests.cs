using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameReaderCommon.UDP;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    [CollectionDefinition(nameof(UDPTelemetryReaderTests), DisableParallelization = true)]
    public class UDPTelemetryReaderCollection
    {
    }

    /// <summary>
    /// Runs alone: the reader forwards through Parallel.ForEach, which waits on the thread pool that
    /// parallel tests keep busy.
    /// </summary>
    [Collection(nameof(UDPTelemetryReaderTests))]
    public class UDPTelemetryReaderTests
    {
        private class TextReader : UDPTelemetryReaderBase<string>
        {
            public TextReader(int port) : base(port)
            {
                OnAcceptBytes += (s, data, e) => e.Accept = data[0] != (byte)'!';
            }

            public override string Convert(byte[] data) => Encoding.ASCII.GetString(data);
        }

        private static int FreePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        private static void Send(int port, string text)
        {
            using (var sender = new UdpClient())
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                sender.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        [Fact]
        public void ReceivedDatagramsAreForwardedAndOnlyAcceptedOnesConverted()
        {
            var port = FreePort();
            using (var second = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var reader = new TextReader(port))
            {
                second.Client.ReceiveTimeout = 2000;
                reader.UDPForwardTargets = new List<IPEndPoint> { (IPEndPoint)second.Client.LocalEndPoint };
                var from = new IPEndPoint(IPAddress.Any, 0);

                Send(port, "speed=80");
                Assert.Equal("speed=80", Encoding.ASCII.GetString(second.Receive(ref from)));
                for (int i = 0; i < 100 && reader.LatestData == null; i++) Thread.Sleep(20);
                Assert.Equal("speed=80", reader.LatestData);
                Assert.True(reader.IsRunning);

                Send(port, "!noise");
                Assert.Equal("!noise", Encoding.ASCII.GetString(second.Receive(ref from)));
                Thread.Sleep(100);
                Assert.Equal("speed=80", reader.LatestData);
            }
        }
    }
}
