using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using GameReaderCommon;
using Xunit;

namespace SimHub.Tests.GameReaderCommon
{
    public class UDPForwarderTests
    {
        [Fact]
        public void ADatagramIsPassedOnToEachTarget()
        {
            using (var first = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var second = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                first.Client.ReceiveTimeout = 2000;
                second.Client.ReceiveTimeout = 2000;
                var forwarder = new UDPFordarder
                {
                    ForwardTargets = new List<IPEndPoint> { (IPEndPoint)first.Client.LocalEndPoint, (IPEndPoint)second.Client.LocalEndPoint }
                };
                var packet = new byte[] { 1, 2, 3, 250 };

                forwarder.Forward(packet);

                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(packet, first.Receive(ref from));
                Assert.Equal(packet, second.Receive(ref from));
            }
        }
    }
}
