/*
 * Listens on one UDP port and forwards each received datagram to a fixed list of endpoints. The
 * constructor parses the targets, binds a shared-address socket and starts the asynchronous
 * receive loop. OnUdpData sends each packet to all targets in parallel through cached per-target
 * clients, then re-arms the receive. Dispose closes the listening socket, and the pending callback
 * ends quietly on the resulting ObjectDisposedException.
 */
namespace SimHub.Plugins.DataPlugins.UDPRelay
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    public class UDPRelay : IDisposable
    {
        public int ListeningPort { get; private set; }

        UdpClient udpSocket;

        List<IPEndPoint> Targets = new List<IPEndPoint>();

        ConcurrentDictionary<string, UdpClient> clients = new ConcurrentDictionary<string, UdpClient>();

        public UDPRelay(int listeningPort, IEnumerable<UDPRelayTarget> targets)
        {
            // Only logs the clash. Binding is still attempted below.
            var game = PluginManager.Instance.GameManager as GameReaderCommon.IUDPGame;
            if (game != null && game.UDPPort == listeningPort)
                Logging.Current.Error($"UDP Relay : Could not listen to UDP Port {listeningPort}, port is already in use by the game reader");

            foreach (var target in targets)
            {
                // An empty address means loopback. IPAddress.Parse accepts only numeric addresses
                // and throws on anything else, which aborts construction.
                this.Targets.Add(new IPEndPoint(IPAddress.Parse(string.IsNullOrEmpty(target.TargetAdress) ? "127.0.0.1" : target.TargetAdress), target.TargetPort));
            }

            this.udpSocket = new UdpClient();
            // Address reuse lets this socket share the port with other sockets bound to it.
            this.udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            this.udpSocket.ExclusiveAddressUse = false;

            try
            {
                IPEndPoint localPort = new IPEndPoint(IPAddress.Any, listeningPort);
                this.udpSocket.Client.Bind(localPort);
                this.udpSocket.BeginReceive(OnUdpData, this.udpSocket);

                // Stays 0 when binding fails, because the catch returns before this line runs.
                this.ListeningPort = listeningPort;
            }
            catch (Exception e)
            {
                Logging.Current.Error($"UDP Relay : Could not listen to UDP Port {listeningPort}, " + e.ToString());
                return;
            }
        }

        public void Dispose()
        {
            this.udpSocket.Close();
        }


        private void OnUdpData(IAsyncResult result)
        {
            try
            {
                // this is what had been passed into BeginReceive as the second parameter:
                UdpClient socket = result.AsyncState as UdpClient;
                // points towards whoever had sent the message:
                IPEndPoint source = new IPEndPoint(0, 0);
                // get the actual message and fill out the source:
                byte[] message = socket.EndReceive(result, ref source);


                Parallel.ForEach(this.Targets, (target) =>
                {
                    // Skips any target on the relay's own port so forwarded packets do not loop
                    // back in. Only the port is compared, so a target on another host with that
                    // port is also skipped.
                    if (target.Port == this.ListeningPort)
                        return;
                    this.clients
                        .GetOrAdd($"{target.Address.ToString()}|{target.Port.ToString()}", (k) => new UdpClient(target.Address.ToString(), target.Port))
                        .Send(message, message.Length);
                });


                // The next receive is armed only after every target has been sent this packet.
                socket.BeginReceive(OnUdpData, socket);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                // After any other error, receiving is re-armed so that one failed send does not
                // stop the relay.
                Logging.Current.Error(e.ToString());
                try
                {
                    UdpClient client = result.AsyncState as UdpClient;
                    client.BeginReceive(OnUdpData, client);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception e2)
                {
                    Logging.Current.Error(e2.ToString());
                }
            }
        }

    }
}
