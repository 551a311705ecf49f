using System;
using System.Net;
using System.Net.Sockets;

namespace GameReaderCommon.UDP
{
    /// <summary>
    /// The receiving side of a UDP port, as UDPTelemetryReaderBase uses it.
    /// </summary>
    public interface ISHUdpClient : IDisposable
    {
        byte[] Receive(ref IPEndPoint remoteEP);

        void Close();
    }

    /// <summary>
    /// A plain socket bound to the port, owned by one reader.
    /// </summary>
    public class SHUdpClient : UdpClient, ISHUdpClient
    {
        public SHUdpClient(int port) : base(port)
        {
        }
    }
}
