using System;
using System.IO.Pipes;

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

        /// <summary>
        /// Milliseconds to wait for the server to accept the connection.
        /// </summary>
        private const int ConnectTimeout = 10000;

        private readonly string pipeName;
        private NamedPipeConnection<TRead, TWrite> connection;

        public NamedPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
        }

        /// <summary>
        /// Connects synchronously and starts reading.
        /// </summary>
        public void Start()
        {
            var stream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                stream.Connect(ConnectTimeout);
            }
            catch (Exception)
            {
                stream.Dispose();
                throw;
            }
            connection = ConnectionFactory.CreateConnection<TRead, TWrite>(stream);
            connection.ReceiveMessage += (c, message) => ServerMessage?.Invoke(c, message);
            connection.Open();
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
        public NamedPipeClient(string pipeName) : base(pipeName)
        {
        }
    }
}
