/*
 * Collects discovery replies. When attached to a client endpoint, AfterReceiveReply reads each
 * reply's WS-Addressing EndpointReference header and the network address the reply came from, then
 * appends the pair to Discovered. Replies missing either piece are ignored.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Collections.Generic;

namespace SimHub.SHSerialPortRemote
{
    public class DiscoveryEndpointInspector : IClientMessageInspector
    {
        /// <summary>
        /// Entries are only appended, with no duplicate check. The first item is the advertised
        /// endpoint URI and the second is the sender's address string from the transport.
        /// </summary>
        public List<(Uri serverIp, string serverPort)> Discovered = new();

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (!reply.Properties.TryGetValue(
                    RemoteEndpointMessageProperty.Name, out object prop))
                return;

            var remoteProp = prop as RemoteEndpointMessageProperty;
            if (remoteProp == null)
                return;

            // Extract EndpointReference from Discovery SOAP header
            int index = reply.Headers.FindHeader(
                "EndpointReference",
                "http://www.w3.org/2005/08/addressing"
            );

            if (index < 0)
                return;

            var epAddress = EndpointAddress.ReadFrom(
                AddressingVersion.WSAddressing10,
                reply.Headers.GetReaderAtHeader(index),
                "EndpointReference",
                "http://www.w3.org/2005/08/addressing"
            );
            if (epAddress?.Uri != null)
            {
                // announce discovery
                Discovered.Add((epAddress.Uri, remoteProp.Address));
            }
        }

        /// <summary>
        /// No per-request state is needed, so the correlation state handed to AfterReceiveReply is
        /// null.
        /// </summary>
        public object BeforeSendRequest(ref Message request, IClientChannel channel) => null;
    }
}
