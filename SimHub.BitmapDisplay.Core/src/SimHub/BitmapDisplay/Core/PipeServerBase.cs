using System;
using System.Collections.Concurrent;
using System.Threading;
using NamedPipeWrapper;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// The host's end of a service proxy: it listens on a pipe, forwards calls to the PipeClient on the
    /// other end and raises the events that the service sends back.
    /// </summary>
    public abstract class PipeServerBase : IDisposable
    {
        private NamedPipeServer<PipeMessage> server;
        private NamedPipeConnection<PipeMessage, PipeMessage> connection;
        private readonly ManualResetEvent clientConnected = new ManualResetEvent(false);
        private readonly ConcurrentDictionary<int, BlockingCollection<PipeMessage>> pendingCalls = new ConcurrentDictionary<int, BlockingCollection<PipeMessage>>();
        private Func<bool> isRemoteAlive;
        private Action shutdownRemote;
        private int lastCallId;
        private volatile bool disconnected;
        private readonly BlockingCollection<PipeMessage> events = new BlockingCollection<PipeMessage>();

        /// <summary>
        /// Milliseconds WaitForClient waits for the client to connect.
        /// </summary>
        private const int ConnectTimeout = 20000;

        /// <summary>
        /// Starts listening on pipename. isRemoteAlive tells whether the other end still runs;
        /// shutdownRemote ends it after it was asked to shut down.
        /// </summary>
        public void Init(string pipename, Func<bool> isRemoteAlive, Action shutdownRemote)
        {
            this.isRemoteAlive = isRemoteAlive;
            this.shutdownRemote = shutdownRemote;
            server = new NamedPipeServer<PipeMessage>(pipename);
            server.ClientConnected += c =>
            {
                connection = c;
                clientConnected.Set();
            };
            server.ClientDisconnected += c =>
            {
                if (c == connection)
                    OnDisconnected();
            };
            server.ClientMessage += (c, message) => OnMessage(message);
            server.Start();
            // Events are raised on their own thread, so a handler may call the service again.
            new Thread(() =>
            {
                foreach (var e in events.GetConsumingEnumerable())
                    OnRemoteEvent(e.Name, e.Arguments);
            }) { IsBackground = true, Name = "PipeServerBase events" }.Start();
        }

        /// <summary>
        /// Blocks until the client has connected; throws when it does not come or its process ends.
        /// </summary>
        public void WaitForClient()
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(ConnectTimeout);
            while (!clientConnected.WaitOne(50))
            {
                if (!IsRemoteAlive())
                    throw new PipeServerBaseRemoteServiceLostException("Remote service ended before connecting");
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Remote service did not connect");
            }
        }

        /// <summary>
        /// Calls a method of the remote service and returns its result. Throws
        /// PipeServerBaseRemoteServiceLostException when the service is gone, and
        /// PipeServerBaseRemoteServiceException with its message when the method threw.
        /// </summary>
        protected object Call(string method, params object[] arguments)
        {
            var con = connection;
            if (con == null || disconnected || !IsRemoteAlive())
                throw new PipeServerBaseRemoteServiceLostException("Remote service lost");

            var callId = Interlocked.Increment(ref lastCallId);
            var reply = new BlockingCollection<PipeMessage>(1);
            pendingCalls[callId] = reply;
            try
            {
                con.PushMessage(new PipeMessage { Kind = PipeMessageKind.Call, CallId = callId, Name = method, Arguments = arguments });
                PipeMessage answer;
                while (!reply.TryTake(out answer, 100))
                {
                    if (disconnected || !IsRemoteAlive())
                        throw new PipeServerBaseRemoteServiceLostException("Remote service lost");
                }
                if (answer.Error != null)
                    throw new PipeServerBaseRemoteServiceException(answer.Error);
                return answer.Result;
            }
            finally
            {
                pendingCalls.TryRemove(callId, out _);
            }
        }

        protected T Call<T>(string method, params object[] arguments)
        {
            return (T)Call(method, arguments);
        }

        /// <summary>
        /// Called in order, on one thread, for each event the service sends.
        /// </summary>
        protected abstract void OnRemoteEvent(string name, object[] arguments);

        /// <summary>
        /// Ends the remote side once it was asked to shut down.
        /// </summary>
        protected void ShutdownRemote()
        {
            shutdownRemote?.Invoke();
        }

        public virtual void Dispose()
        {
            OnDisconnected();
            server?.Stop();
            server = null;
            events.CompleteAdding();
        }

        private bool IsRemoteAlive()
        {
            return isRemoteAlive?.Invoke() ?? true;
        }

        private void OnDisconnected()
        {
            disconnected = true;
        }

        private void OnMessage(PipeMessage message)
        {
            if (message.Kind == PipeMessageKind.Reply)
            {
                if (pendingCalls.TryGetValue(message.CallId, out var reply))
                    reply.TryAdd(message);
            }
            else if (message.Kind == PipeMessageKind.Event)
            {
                if (!events.IsAddingCompleted)
                    events.Add(message);
            }
        }
    }
}
