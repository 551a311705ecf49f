using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.UDPRelay;
using Xunit;

namespace SimHub.Tests.DataPlugins
{
    /// <summary>
    /// The relay that the UDP Relay plugin's screen runs, forwarding to a listener on this machine.
    /// </summary>
    public class UDPRelayTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "UDPRelayTests" + Guid.NewGuid().ToString("N"));

        public UDPRelayTests()
        {
            // Built only for what its constructor sets up under root; the instance is not kept,
            // and Dispose deletes root with everything in it.
            new PluginManager(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which is released on return, so it is free but
        /// nothing listens on it. Another socket could take it before the relay binds it.
        /// </summary>
        private static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void ADatagramIsForwardedToATargetWithNoAddress()
        {
            using (var target = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var targetPort = ((IPEndPoint)target.Client.LocalEndPoint).Port;
                var listeningPort = FreeUdpPort();
                // The relay must still deliver over loopback to a target whose address is left
                // blank.
                using (var relay = new UDPRelay(listeningPort, new[] { new UDPRelayTarget { TargetAdress = "", TargetPort = targetPort } }))
                {
                    Assert.Equal(listeningPort, relay.ListeningPort);
                    var received = target.ReceiveAsync();
                    using (var game = new UdpClient())
                        game.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, listeningPort));

                    // The bounded wait makes a lost datagram fail the test instead of hanging it.
                    Assert.True(received.Wait(TimeSpan.FromSeconds(5)));
                    Assert.Equal(new byte[] { 1, 2, 3 }, received.Result.Buffer);
                }
            }
        }

        [Fact]
        public void ATargetThatRefusesDatagramsDoesNotStopTheRelay()
        {
            using (var target = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var targetPort = ((IPEndPoint)target.Client.LocalEndPoint).Port;
                var listeningPort = FreeUdpPort();
                // The first target's port has no listener. It is listed before the working one, so
                // the relay meets the failing send before it reaches the good target.
                var targets = new[]
                {
                    new UDPRelayTarget { TargetAdress = "", TargetPort = FreeUdpPort() },
                    new UDPRelayTarget { TargetAdress = "", TargetPort = targetPort },
                };
                using (var relay = new UDPRelay(listeningPort, targets))
                using (var game = new UdpClient())
                {
                    var relayEndPoint = new IPEndPoint(IPAddress.Loopback, listeningPort);
                    var received = target.ReceiveAsync();
                    game.Send(new byte[] { 1 }, 1, relayEndPoint);
                    Assert.True(received.Wait(TimeSpan.FromSeconds(5)));

                    // The closed port has answered the first datagram as refused, so sending the
                    // second one to it fails.
                    received = target.ReceiveAsync();
                    game.Send(new byte[] { 2 }, 1, relayEndPoint);
                    // Datagram 2 may or may not arrive, so the result of this wait is left
                    // unchecked.
                    received.Wait(TimeSpan.FromSeconds(1));

                    game.Send(new byte[] { 3 }, 1, relayEndPoint);
                    // If datagram 2 arrived, this receive is used up and a new one must wait for
                    // 3. Otherwise the pending receive takes 3.
                    if (received.IsCompleted)
                        received = target.ReceiveAsync();
                    Assert.True(received.Wait(TimeSpan.FromSeconds(5)));
                    // Payload 3 getting through shows the relay kept running after the failed
                    // send.
                    Assert.Equal(new byte[] { 3 }, received.Result.Buffer);
                }
            }
        }
    }
}
