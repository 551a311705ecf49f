using System;
using System.IO.Pipes;
using System.Threading;

namespace NamedPipeWrapper
{
    /// <summary>
    /// Connects to a named pipe server and exchanges messages over one connection.
    /// </summary>
    public class NamedPipeClient<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        public event ConnectionMessageEventHandler<TRead, TWrite> ServerMessage;

        public event ConnectionEventHandler<TRead, TWrite> Disconnected;

        public event PipeExceptionEventHandler Error;

        private readonly string pipeName;
        private readonly string serverName;
        private readonly ManualResetEvent connected = new ManualResetEvent(false);
        private NamedPipeConnection<TRead, TWrite> connection;

        public NamedPipeClient(string pipeName, string serverName = ".")
        {
            this.pipeName = pipeName;
            this.serverName = serverName;
        }

        /// <summary>
        /// Milliseconds to wait for the server to accept the connection.
        /// </summary>
        public int ConnectTimeout { get; set; } = 10000;

        /// <summary>
        /// Connects synchronously and starts reading.
        /// </summary>
        public void Start()
        {
            var stream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                stream.Connect(ConnectTimeout);
            }
            catch (Exception e)
            {
                stream.Dispose();
                Error?.Invoke(e);
                throw;
            }
            connection = ConnectionFactory.CreateConnection<TRead, TWrite>(pipeName, stream);
            connection.ReceiveMessage += (c, message) => ServerMessage?.Invoke(c, message);
            connection.Disconnected += c => Disconnected?.Invoke(c);
            connection.Error += (c, e) => Error?.Invoke(e);
            connection.Open();
            connected.Set();
        }

        public bool WaitForConnection(int millisecondsTimeout)
        {
            return connected.WaitOne(millisecondsTimeout);
        }

        public void PushMessage(TWrite message)
        {
            connection?.PushMessage(message);
        }

        public void Stop()
        {
            connection?.Close();
        }
    }

    /// <summary>
    /// A client that reads and writes the same message type.
    /// </summary>
    public class NamedPipeClient<TReadWrite> : NamedPipeClient<TReadWrite, TReadWrite>
        where TReadWrite : class
    {
        public NamedPipeClient(string pipeName, string serverName = ".") : base(pipeName, serverName)
        {
        }
    }
}
