/*
 * Builds the TCP binding for the remote serial service: binary message encoding over net.tcp, open
 * and close timeouts set by the caller, a 30-second limit on sends and a 5-minute limit on
 * receives.
 */
using System;
using System.IO.Ports;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.Net.Sockets;

namespace SimHub.SHSerialPortRemote
{
    public static class WcfBindings
    {
        /// <summary>
        /// Caps each message, including the byte arrays of read and write calls, at 4096 bytes. In
        /// buffered mode MaxBufferSize must equal MaxReceivedMessageSize, so the two change
        /// together.
        /// </summary>
        public static Binding CreateFastTcpBinding(TimeSpan timeout)
        {
            // ---- Binary encoding ----
            BinaryMessageEncodingBindingElement encoding = new BinaryMessageEncodingBindingElement();

            // ---- TCP transport ----
            TcpTransportBindingElement transport = new TcpTransportBindingElement
            {
                PortSharingEnabled = false,

                MaxBufferSize = 4096,
                MaxReceivedMessageSize = 4096
            };

            return new CustomBinding(encoding, transport)
            {
                OpenTimeout = timeout,
                SendTimeout = TimeSpan.FromSeconds(30),
                ReceiveTimeout = TimeSpan.FromMinutes(5),
                CloseTimeout = timeout
            };
        }
    }
}
