using System;

namespace GameReaderCommon.UDP
{
    /// <summary>
    /// Lets a handler of UDPTelemetryReaderBase.OnAcceptBytes drop a datagram before it is
    /// converted: setting Accept to false skips it. Datagrams are accepted by default.
    /// </summary>
    public class AcceptEventArgs : EventArgs
    {
        public bool Accept { get; set; } = true;
    }

    public delegate void AcceptBytesEventHandler(object sender, byte[] data, AcceptEventArgs e);

    /// <summary>
    /// Lets a handler of UDPTelemetryReaderBase.OnAccept drop a converted packet (Accept = false).
    /// </summary>
    public delegate void AcceptEventHandler<T>(object sender, ref T data, AcceptEventArgs e);
}
