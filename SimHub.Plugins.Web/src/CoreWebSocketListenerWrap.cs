/*
 * Wraps an accepted ASP.NET Core WebSocket as an ISocket and builds a RemoteDash around itself
 * with the given connection and context ids. Every outgoing message is framed as the pid, a pipe,
 * then JSON or raw text.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using System;
using System.Net.WebSockets;
using Microsoft.AspNetCore.Http;

namespace SimHub.Plugins.Web
{        
    class CoreWebSocketListenerWrap : WebSocketBase, ISocket
    {
        public RemoteDash RemoteDash { get; }

        public CoreWebSocketListenerWrap(WebSocket webSocket, HttpContext httpContext,  Guid? remoteConnectionID, string contextID) : base(webSocket, httpContext)
        {
            RemoteDash = new RemoteDash(this, remoteConnectionID, contextID);
        }

        public void SendObject(long pid, object message)
        {
            // Example: pid 7 and an object with A = 1 give 7|{"A":1}; Wait blocks the caller until
            // the send finishes.
            var s = pid.ToString()+ "|" + JsonConvert.SerializeObject(message);
            SendString(s).Wait();
        }

        public void SendText(long pid, string message)
        {
            var s = pid.ToString()+ "|" + message;
            SendString(s).Wait();
        }
    }       
}
