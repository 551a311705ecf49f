using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;

namespace SimHub.Plugins.Web
{
    /// <summary>
    /// The web dash protocol's side of a socket: sends prefixed frames to the browser.
    /// </summary>
    public interface ISocket
    {
        bool IsConnected { get; }

        void SendObject(long pid, object message);
    }

    /// <summary>
    /// One dashboard shown by a browser over a web dash socket. WebPlugin's data loop sends it the
    /// changes of its registered components; Connections holds every open dash by connection id.
    /// Written from WebPlugin's use of it.
    /// </summary>
    public class RemoteDash
    {
        public static readonly Dictionary<string, RemoteDash> Connections = new Dictionary<string, RemoteDash>();

        private readonly List<object> pendingMessages = new List<object>();
        private long pid;

        public RemoteDash(ISocket socket, Guid? remoteConnectionID, string contextID)
        {
            Socket = socket;
            RemoteConnectionId = remoteConnectionID;
            ContextId = contextID;
        }

        public ISocket Socket { get; }
        public Guid? RemoteConnectionId { get; }
        public string ContextId { get; }
        public string MainDash { get; set; }
        public string RemoteIpAddress { get; set; }
        public bool IsEmbedded { get; set; }
        public bool? ReceivePluginMessages { get; set; }
        public WebDashParameters DashParameters { get; set; } = new WebDashParameters();
        public RegisteredComponents RegisteredComponents { get; set; }
        public Task RefreshTask { get; set; }
        public int RenderIncrement { get; set; }
        public long PacketsSent { get; set; }
        public long PacketsAcknowledged { get; set; }
        public int IsThrottling { get; set; }
        public int RedLine { get; set; }
        public Color FlashColor { get; set; }

        /// <summary>Fires once a second when no frame was sent, so the browser sees the link alive.</summary>
        public FrameDebouncer DataFrameDebouncer { get; } = new FrameDebouncer(1000);

        public bool HasMessages()
        {
            lock (pendingMessages)
            {
                return pendingMessages.Count > 0;
            }
        }

        public void pluginMessage(PluginMessageEventArgs e)
        {
            lock (pendingMessages)
            {
                pendingMessages.Add(e);
            }
        }

        public void inputPressed(object input) => Send(new { InputPressed = input });

        public void SpecificInputPressed(object input, string id) => Send(new { InputPressed = input, Id = id });

        /// <summary>Sends a frame with the pending plugin messages; counts it for throttling.</summary>
        public void componentsUpdated(Dictionary<string, object> result)
        {
            lock (pendingMessages)
            {
                if (pendingMessages.Count > 0)
                {
                    result["M"] = pendingMessages.ToArray();
                    pendingMessages.Clear();
                }
            }
            PacketsSent++;
            Send(result);
        }

        private void Send(object message)
        {
            if (Socket.IsConnected)
            {
                Socket.SendObject(System.Threading.Interlocked.Increment(ref pid), message);
            }
        }
    }

    /// <summary>What the browser asked for when it opened the dash.</summary>
    public class WebDashParameters
    {
        public bool AllowDashRedlineFlash { get; set; } = true;
    }

    /// <summary>True when no Reset happened within the interval.</summary>
    public class FrameDebouncer
    {
        private readonly TimeSpan interval;
        private DateTime last = DateTime.UtcNow;

        public FrameDebouncer(int intervalMs)
        {
            interval = TimeSpan.FromMilliseconds(intervalMs);
        }

        public bool Debounce() => DateTime.UtcNow - last >= interval;

        public void Reset() => last = DateTime.UtcNow;
    }
}
