/*
 * Bridges one web socket connection to the stream deck plugin by keeping a ButtonAdapter per
 * button uid. Incoming JSON text messages carry a uid and an action: setsettings creates or
 * replaces the adapter from the payload, close removes it, and onKeyUp or onKeyDown forward the
 * press to the adapter's host. Adapters send their updates back through SendString on this same
 * connection. A client disconnect closes and drops every adapter.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;

using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using SimHub;
using SimHub.Plugins.StreamDeckButtons;
using SimHub.Plugins.StreamDeckButtons.Models;
using TaltaZa.Extensions;


namespace SimHub.Plugins.Web
{
    internal class StreamDeckWebSocketListenerWrap : WebSocketBase
    {
       
        /// <summary>
        /// An unknown uid does nothing, since the lookup yields null and removing a missing key is
        /// a no-op.
        /// </summary>
        public void Closebutton(string uid)
        {

            lock (adapters)
            {
                ButtonAdapter buttonAdapter = adapters.GetValueOrDefault(uid, null);
                buttonAdapter?.Close();
                adapters.Remove(uid);
            }
        }
        /// <summary>
        /// Live adapters keyed by button uid; the dictionary is also the lock object for adding,
        /// replacing and removing them.
        /// </summary>
        Dictionary<string, ButtonAdapter> adapters = new Dictionary<string, ButtonAdapter>();

        private void SetSettings(string uid, JToken button)
        {
            lock (adapters)
            {
                // A repeated setsettings for the same uid closes the old adapter first, so its
                // registration is dropped before the new one registers, and the indexer below then
                // overwrites the entry.
                ButtonAdapter buttonAdapter = adapters.GetValueOrDefault(uid, null);
                if (buttonAdapter != null)
                {
                    Logging.Current.Debug("Stream deck Button closing");
                    buttonAdapter.Close();//remove the button if it is already created closing it
                }
                Logging.Current.Debug("Stream deck Button created");
                StreamDeckButtonInstance instance = button.ToObject<StreamDeckButtonInstance>();

                buttonAdapter = new ButtonAdapter(uid, this, instance);
                adapters[uid]= buttonAdapter;
            }
        }

        public StreamDeckWebSocketListenerWrap(WebSocket webSocket, HttpContext httpContext) : base(webSocket,httpContext)
        {
            // These two base class events drive all button handling for this connection.
            OnMessage += StreamDeckWebSocketListenerWrap_OnMessage;
            OnClientDisconnected += StreamDeckWebSocketListenerWrap_OnClientDisconnected;

        }

        private void StreamDeckWebSocketListenerWrap_OnClientDisconnected(object sender, EventArgs e)
        {
            lock (adapters) {
                Logging.Current.Info("Stream deck Button ws disconnected");
                // Each adapter unregisters from the plugin before the map is emptied, so none
                // stays registered after the connection ends.
                foreach (var item in adapters.ToList())
                {
                    item.Value.Close();
                }
                adapters.Clear();
            }
        }

        private void StreamDeckWebSocketListenerWrap_OnMessage(object sender, MessageReceived e)
        {
            JObject rrr = JObject.Parse(e.Message);
            var uids = rrr.GetValue("uid");
            string uid=uids.ToString();
            // Actions other than the four below fall through the switch and are ignored.
            switch (rrr.GetValue("action").ToString())
            {
                case "setsettings":
                    SetSettings(uid, rrr.GetValue("payload"));

                    break;
                case "close":
                    Closebutton(uid);
                    break;
                case "onKeyUp":
                    {
                        // A key event for a uid with no adapter, such as one arriving before
                        // setsettings, returns without effect.
                        ButtonAdapter buttonAdapter = adapters.GetValueOrDefault(uid, null);
                        if (buttonAdapter == null)
                            return;
                        StreamDeckButtonHost host = buttonAdapter.Host;
                        host?.OnKeyUp(uid);
                    }
                    break;
                case "onKeyDown":
                    {
                        ButtonAdapter buttonAdapter = adapters.GetValueOrDefault(uid, null);
                        if (buttonAdapter == null)
                            return;
                        StreamDeckButtonHost host = buttonAdapter.Host;
                        host?.OnKeyDown(uid);
                    }
                    break;

            }
        }

        public void SendBytes(byte[] data)
        {
            // Sends the data as one complete binary message, marked as the end of the message,
            // with no cancellation.
            webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None);
        }
        


        /// <summary>
        /// Exposes the base text send to ButtonAdapter, which holds a reference to this wrapper.
        /// </summary>
        public void SendString(string messaget)
        {
            base.SendString(messaget);
        }

        
    }
}
