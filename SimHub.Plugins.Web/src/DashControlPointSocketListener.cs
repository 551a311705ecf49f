/*
 * Represents one browser connected as a remote dash device over a WebSocket. A listener built with
 * a slot is stored in a static table under a fresh RemoteControlId; it registers with its
 * WebDashDevice slot when the client connects, and unregisters and leaves the table when it
 * disconnects. The dash address it sends carries that id, and RegisterRemoteDash and
 * UnregisterRemoteDash attach or detach a RemoteDash by it. Display settings and commands reach
 * the browser as "command|value" strings sent on background tasks.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace SimHub.Plugins.Web
{
    class DashControlPointSocketListener : WebSocketBase, IConnectedWebDashDevice
    {
        public Guid RemoteControlId { get; } = Guid.NewGuid();        
        private Random random = new Random();
        public DashControlPointSocketListener(WebSocket webSocket, HttpContext httpContext, WebDashDevice candidate) : base(webSocket, httpContext)
        {
            // With no slot the client is told "missingslot|" and construction stops: no events are
            // hooked, the listener is not put in Listeners, and Candidate stays null.
            if (candidate is null)
            {
                SendString("missingslot|");
                return;
            }
            Candidate = candidate;            

            OnClientConnected        += DashControlPointSocketListener_OnClientConnected;
            OnClientDisconnected     += DashControlPointSocketListener_OnClientDisconnected;

            // The key is a new Guid, so the update branch could only put this same instance back.
            Listeners.AddOrUpdate(RemoteControlId, this, (k, o) => this);
        }

        public WebDashDevice Candidate { get; }

        public OutputPlugins.GraphicalDash.GraphicalDashItem CurrentDashboard { get; set; }
        public bool EnableOnDashMessaging
        {
            // Reads false while no RemoteDash is attached, and a value set then is dropped.
            get => RemoteDash?.ReceivePluginMessages == true;
            set
            {
                if (RemoteDash != null)
                {
                    RemoteDash.ReceivePluginMessages = value;
                }
            }
        }

        private bool forceLandscape;
        public bool DisableFullScreenButton {
            get
            {
                return disableFullScreenButton;
            }
            set
            {
                // Only a real change is sent; setting true twice sends
                // "disablefullscreenbutton|True" once.
                if (disableFullScreenButton != value)
                {
                    disableFullScreenButton = value;
                    Task.Run(async () => await SendString("disablefullscreenbutton|"+ value.ToString()));
                }
            }
        }

        public bool ForceLandscape {
            get
            {
                return forceLandscape;
            }
            set
            {
                if (forceLandscape != value)
                {
                    forceLandscape = value;
                    Task.Run(async () => await SendString("forcelandscape|" + value.ToString()));
                }
            }
        }

        private bool flipY;
        private bool disableFullScreenButton;

        public bool FlipY {
            get
            {
                return flipY;
            }
            set
            {
                if (flipY != value)
                {
                    flipY = value;
                    Task.Run(async () => await SendString("flipy|" + value.ToString()));
                }
            }
        }

        public RemoteDash RemoteDash { get; private set; }

        public string UserAgent => ClientConnected.UserAgent;
        public string IP => ClientConnected.ClientIp;

        public void LoadDashboard(GraphicalDashItem dashItem)
        {            
            CurrentDashboard = dashItem;            
            // Example: code "My Dash" and random 1234 give
            // /Dash?v=1234#My%20Dash|nocontrols|remotecontrolid,<RemoteControlId>; the random v
            // makes each load's URL differ.
            string address = string.Format("/Dash?v={0}#{1}|nocontrols|remotecontrolid,", random.Next(10000), Uri.EscapeDataString(dashItem.Code)) + RemoteControlId.ToString();
            Task.Run(async () => await SendString("setdash|"+address));
        }

        public static void RegisterRemoteDash(Guid remoteControlId, RemoteDash dash)
        {
            // The indexer throws KeyNotFoundException when the id is not in Listeners, such as
            // after the client disconnected.
            Listeners[remoteControlId].RemoteDash = dash;
        }

        void DashControlPointSocketListener_OnClientConnected(object sender, ClientConnected e)
        {
            Candidate.Register(this);
        }

        void DashControlPointSocketListener_OnClientDisconnected(object sender, EventArgs e)
        {
            Candidate.Unregister(this);
            // After this, lookups by this id through the static methods no longer find the
            // listener.
            Listeners.TryRemove(RemoteControlId, out _);
        }

        internal static void UnregisterRemoteDash(Guid remoteConnectionId, RemoteDash remoteDash)
        {
            if (DashControlPointSocketListener.Listeners.ContainsKey(remoteConnectionId))
            {
                DashControlPointSocketListener.Listeners[remoteConnectionId].RemoteDash = null;
            }
        }

        public void TriggerAction(DashActions e)
        {
            // Every step is null-conditional, so the action is dropped while no dash, components
            // or editor is attached.
            RemoteDash?.RegisteredComponents?.MainEditor?.Instance_CommandReceived(e);
        }

        public void ForceDisconnect()
        {
            Task.Run(async () => await SendString("forcedisconnect|"));
        }
        public void ReloadDashboard()
        {
            // Does nothing until LoadDashboard has run at least once.
            if (CurrentDashboard != null)
            {
                LoadDashboard(CurrentDashboard);
            }
        }

        /// <summary>
        /// Shared by every instance; connect and disconnect handlers and the static methods may
        /// touch it from different threads.
        /// </summary>
        static ConcurrentDictionary<Guid, DashControlPointSocketListener> Listeners = new ConcurrentDictionary<Guid, DashControlPointSocketListener>();

        internal static string GetContextId(Guid remoteConnectionId)
        {
            // The slot's root instance id is returned only when the slot saves screens; an unknown
            // id or SaveScreens false gives null.
            if (Listeners.ContainsKey(remoteConnectionId) && Listeners[remoteConnectionId].Candidate.SaveScreens)
            {
                return Listeners[remoteConnectionId].Candidate.RootInstance.InstanceId.ToString();
            }
            return null;
        }
    }
}
