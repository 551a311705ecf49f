using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameReaderCommon.UDP
{
    /// <summary>
    /// A port that several readers of this process listen on at once: one socket per port, and each
    /// client gets its own copy of every datagram, queued up to its queue size (newer datagrams are
    /// dropped while the queue is full). The socket closes with its last client.
    /// </summary>
    public sealed class SharedSHUdpClient : ISHUdpClient
    {
        private static readonly Dictionary<int, Port> ports = new Dictionary<int, Port>();

        private readonly Port port;
        private readonly BlockingCollection<Tuple<byte[], IPEndPoint>> queue;
        private readonly CancellationTokenSource closed = new CancellationTokenSource();

        public SharedSHUdpClient(int port, int queueSize)
        {
            queue = new BlockingCollection<Tuple<byte[], IPEndPoint>>(queueSize);
            lock (ports)
            {
                if (!ports.TryGetValue(port, out this.port))
                {
                    this.port = new Port(port);
                    ports[port] = this.port;
                }
                this.port.Clients.Add(this);
            }
        }

        /// <summary>
        /// Waits for the next datagram; throws ObjectDisposedException once closed.
        /// </summary>
        public byte[] Receive(ref IPEndPoint remoteEP)
        {
            try
            {
                var item = queue.Take(closed.Token);
                remoteEP = item.Item2;
                return item.Item1;
            }
            catch (OperationCanceledException)
            {
                throw new ObjectDisposedException(nameof(SharedSHUdpClient));
            }
        }

        public void Close()
        {
            lock (ports)
            {
                if (closed.IsCancellationRequested) return;
                closed.Cancel();
                port.Clients.Remove(this);
                if (port.Clients.Count == 0)
                {
                    ports.Remove(port.Number);
                    port.Socket.Close();
                }
            }
        }

        public void Dispose() => Close();

        private sealed class Port
        {
            public readonly int Number;
            public readonly UdpClient Socket;
            public readonly List<SharedSHUdpClient> Clients = new List<SharedSHUdpClient>();

            public Port(int number)
            {
                Number = number;
                Socket = new UdpClient(number);
                new Thread(ReceiveLoop) { IsBackground = true, Name = "SharedSHUdpClient " + number }.Start();
            }

            private void ReceiveLoop()
            {
                while (true)
                {
                    byte[] data;
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        data = Socket.Receive(ref remote);
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (SocketException)
                    {
                        // Closed by the last client, or an ICMP error from a previous send.
                        lock (ports)
                        {
                            if (Clients.Count == 0) return;
                        }
                        continue;
                    }

                    SharedSHUdpClient[] clients;
                    lock (ports)
                    {
                        clients = Clients.ToArray();
                    }
                    foreach (var client in clients)
                        client.queue.TryAdd(Tuple.Create((byte[])data.Clone(), remote));
                }
            }
        }
    }
}
