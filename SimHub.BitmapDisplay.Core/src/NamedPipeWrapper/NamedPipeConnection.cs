using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using NamedPipeWrapper.IO;
using NamedPipeWrapper.Threading;

namespace NamedPipeWrapper
{
    /// <summary>
    /// One open pipe between a server and a client: a reader thread raising ReceiveMessage and a
    /// writer thread sending the queued messages in order.
    /// </summary>
    public class NamedPipeConnection<TRead, TWrite>
        where TRead : class
        where TWrite : class
    {
        public event ConnectionEventHandler<TRead, TWrite> Disconnected;

        public event ConnectionMessageEventHandler<TRead, TWrite> ReceiveMessage;

        private readonly PipeStreamWrapper<TRead, TWrite> streamWrapper;
        /// <summary>
        /// Unbounded. Messages pushed faster than the pipe sends them build up here.
        /// </summary>
        private readonly BlockingCollection<TWrite> writeQueue = new BlockingCollection<TWrite>();
        /// <summary>
        /// Goes from 0 to 1 once, so Disconnected fires a single time even though both workers end.
        /// </summary>
        private int notifiedDisconnected;

        internal NamedPipeConnection(PipeStream stream)
        {
            streamWrapper = new PipeStreamWrapper<TRead, TWrite>(stream);
        }

        /// <summary>
        /// Either thread ending, normally or by exception, closes the whole connection.
        /// </summary>
        public void Open()
        {
            var readWorker = new Worker();
            readWorker.Succeeded += OnSucceeded;
            readWorker.Error += OnError;
            readWorker.DoWork(ReadPipe);

            var writeWorker = new Worker();
            writeWorker.Succeeded += OnSucceeded;
            writeWorker.Error += OnError;
            writeWorker.DoWork(WritePipe);
        }

        /// <summary>
        /// Messages pushed after Close are dropped. The catch covers CompleteAdding landing between
        /// the check and the Add.
        /// </summary>
        public void PushMessage(TWrite message)
        {
            if (!writeQueue.IsAddingCompleted)
            {
                try
                {
                    writeQueue.Add(message);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// May run several times, from each worker and from the owner.
        /// </summary>
        public void Close()
        {
            writeQueue.CompleteAdding();
            try
            {
                streamWrapper.Close();
            }
            catch
            {
            }
        }

        private void OnSucceeded()
        {
            Close();
            if (Interlocked.Exchange(ref notifiedDisconnected, 1) == 0)
                Disconnected?.Invoke(this);
        }

        /// <summary>
        /// The exception is discarded, and a failure ends the connection just like a normal end.
        /// </summary>
        private void OnError(Exception exception)
        {
            OnSucceeded();
        }

        private void ReadPipe()
        {
            while (true)
            {
                TRead obj;
                try
                {
                    obj = streamWrapper.ReadObject();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (obj == null)
                    return;
                // Handlers run on the reader thread. One that throws ends the reader, and so the
                // connection.
                ReceiveMessage?.Invoke(this, obj);
            }
        }

        private void WritePipe()
        {
            foreach (var message in writeQueue.GetConsumingEnumerable())
            {
                // Once the pipe is gone, any messages still queued are never sent.
                if (!streamWrapper.IsConnected)
                    return;
                streamWrapper.WriteObject(message);
            }
        }
    }

    internal static class ConnectionFactory
    {
        public static NamedPipeConnection<TRead, TWrite> CreateConnection<TRead, TWrite>(PipeStream stream)
            where TRead : class
            where TWrite : class
        {
            return new NamedPipeConnection<TRead, TWrite>(stream);
        }
    }
}
