// Stand-in for the outside library ksBroadcastingNetwork (the game's broadcasting SDK client): the
// UDP client that registers with the game's broadcasting port and feeds BroadcastingNetworkProtocol.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ksBroadcastingNetwork
{
    public class ACCUdpRemoteClient : IDisposable
    {
        /// <summary>Seconds between two registration attempts.</summary>
        public static double ReconnectDelaySeconds = 5;

        /// <summary>Seconds without a message after which the connection counts as lost.</summary>
        public static double TimeoutSeconds = 10;

        private readonly UdpClient client;
        private readonly Thread listenThread;
        private readonly object sync = new object();
        private volatile bool disposed;
        private bool active;
        private bool connected;
        private DateTime lastAttempt = DateTime.MinValue;

        public ACCUdpRemoteClient(string ip, int port, string displayName, string connectionPassword, string commandPassword, int msRealtimeUpdateInterval)
        {
            IpPort = $"{ip}:{port}";
            Port = port;
            DisplayName = displayName;
            ConnectionPassword = connectionPassword;
            CommandPassword = commandPassword;
            MsRealtimeUpdateInterval = msRealtimeUpdateInterval;

            client = new UdpClient();
            client.Connect(ip, port);
            MessageHandler = new BroadcastingNetworkProtocol(IpPort, Send);
            MessageHandler.OnConnectionStateChanged += (id, success, ro, err) =>
            {
                lock (sync)
                    connected = success;
            };
            listenThread = new Thread(Listen) { IsBackground = true, Name = "ACC broadcasting " + IpPort };
            listenThread.Start();
        }

        public BroadcastingNetworkProtocol MessageHandler { get; }
        public string IpPort { get; }
        public int Port { get; }
        public string DisplayName { get; }
        public string ConnectionPassword { get; }
        public string CommandPassword { get; }
        public int MsRealtimeUpdateInterval { get; }

        /// <summary>UTC time of the last message received from the game.</summary>
        public DateTime LastDataReceived { get; private set; } = DateTime.MinValue;

        public bool IsConnected
        {
            get { lock (sync) return connected; }
        }

        /// <summary>
        /// Tells the client whether the game is live; registration is only attempted while it is.
        /// </summary>
        public void SetStatus(bool isActive)
        {
            lock (sync)
                active = isActive;
        }

        /// <summary>
        /// Registers with the game when live and not connected (at most every ReconnectDelaySeconds);
        /// drops a connection that has gone silent for TimeoutSeconds.
        /// </summary>
        public void AutoConnect()
        {
            bool lost = false;
            bool register = false;
            lock (sync)
            {
                if (disposed)
                    return;
                if (connected && (DateTime.UtcNow - LastDataReceived).TotalSeconds > TimeoutSeconds)
                {
                    connected = false;
                    lost = true;
                }
                if (!connected && active && (DateTime.UtcNow - lastAttempt).TotalSeconds >= ReconnectDelaySeconds)
                {
                    lastAttempt = DateTime.UtcNow;
                    register = true;
                }
            }
            if (lost)
                MessageHandler.RaiseConnectionLost("timeout");
            if (register)
                MessageHandler.RequestConnection(DisplayName, ConnectionPassword, MsRealtimeUpdateInterval, CommandPassword);
        }

        private void Send(byte[] payload)
        {
            try
            {
                if (!disposed)
                    client.Send(payload, payload.Length);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Listen()
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            while (!disposed)
            {
                byte[] data;
                try
                {
                    data = client.Receive(ref remote);
                }
                catch (SocketException)
                {
                    // No listener on the game side yet (port unreachable): try again later.
                    Thread.Sleep(100);
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                LastDataReceived = DateTime.UtcNow;
                try
                {
                    using (var br = new BinaryReader(new MemoryStream(data)))
                        MessageHandler.ProcessMessage(br);
                }
                catch (EndOfStreamException) { }
            }
        }

        /// <summary>Unregisters from the game and closes the client.</summary>
        public void Disconnect()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (disposed)
                return;
            try
            {
                if (IsConnected)
                    MessageHandler.Disconnect();
            }
            catch { }
            disposed = true;
            client.Close();
        }
    }
}
