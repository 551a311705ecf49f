using InSimDotNet;
using InSimDotNet.Out;
using InSimDotNet.Packets;

using System;

namespace LFSReader
{
    /// <summary>
    /// Pairs a received packet with the local time it arrived.
    /// </summary>
    public class IsInfos<T>
    {
        public DateTime receivedAt;
        public T Packet;
    }
}
