using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using NamedPipeWrapper.Threading;

namespace NamedPipeWrapper
{
    /// <summary>
    /// Listens on a pipe name and opens a connection for every client that connects.
    /// </summary>
    public class NamedPipeServer<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        public event ConnectionEventHandler<TRead, TWrite> ClientConnected;

        public event ConnectionEventHandler<TRead, TWrite> ClientDisconnected;

        public event ConnectionMessageEventHandler<TRead, TWrite> ClientMessage;

        private readonly string pipeName;
        /// <summary>
        /// Guarded by locking the list itself.
        /// </summary>
        private readonly List<NamedPipeConnection<TRead, TWrite>> connections = new List<NamedPipeConnection<TRead, TWrite>>();
        private NamedPipeServerStream listeningStream;
        /// <summary>
        /// Written by Stop and read on the listener thread.
        /// </summary>
        private volatile bool shouldKeepRunning;

        public NamedPipeServer(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public void Start()
        {
            shouldKeepRunning = true;
            new Worker().DoWork(ListenSync);
        }

        /// <summary>
        /// The flag is set before disposing the waiting stream, so the listener returns rather than
        /// rethrowing. Clients are closed from a copy so the list can change meanwhile.
        /// </summary>
        public void Stop()
        {
            shouldKeepRunning = false;
            lock (connections)
            {
                foreach (var client in connections.ToArray())
                    client.Close();
            }
            try
            {
                listeningStream?.Dispose();
            }
            catch
            {
            }
        }

        private void ListenSync()
        {
            while (shouldKeepRunning)
            {
                // One server instance per client, so many clients can be connected at once.
                var stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                listeningStream = stream;
                try
                {
                    stream.WaitForConnection();
                }
                catch (Exception)
                {
                    stream.Dispose();
                    if (!shouldKeepRunning)
                        return;
                    throw;
                }
                // A client that connects while Stop runs has its stream closed without being
                // opened.
                if (!shouldKeepRunning)
                {
                    stream.Dispose();
                    return;
                }

                var connection = ConnectionFactory.CreateConnection<TRead, TWrite>(stream);
                // Forwards through a lambda, so ClientMessage handlers added later still get
                // messages.
                connection.ReceiveMessage += (c, message) => ClientMessage?.Invoke(c, message);
                connection.Disconnected += OnClientDisconnected;
                    // Added before Open, so a connection that ends at once is still found and
                    // removed.
                    lock (connections)
                    connections.Add(connection);
                connection.Open();
                // Raised after Open, so the client's messages may arrive before ClientConnected.
                ClientConnected?.Invoke(connection);
            }
        }

        private void OnClientDisconnected(NamedPipeConnection<TRead, TWrite> connection)
        {
            lock (connections)
                connections.Remove(connection);
            ClientDisconnected?.Invoke(connection);
        }
    }

    /// <summary>
    /// A server that reads and writes the same message type.
    /// </summary>
    public class NamedPipeServer<TReadWrite> : NamedPipeServer<TReadWrite, TReadWrite>
        where TReadWrite : class
    {
        public NamedPipeServer(string pipeName) : base(pipeName)
        {
        }
    }
}
