using System;

namespace GameReaderCommon.UDP
{
    /// <summary>
    /// What a UDP reader tells of its socket: the port it listens on and when data last came.
    /// </summary>
    public interface IUDPStatus
    {
        int UdpPort { get; }
        bool IsRunning { get; }
        bool IsPaused { get; }
        DateTime LatestDataReceived { get; }
    }
}
