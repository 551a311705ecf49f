using GameReaderCommon.UDP;
using InSimDotNet.Out;
using System.Collections.Generic;
using System.Net;

namespace LFSReader
{
    /// <summary>
    /// Listens for OutGauge packets on one UDP port and keeps the latest one.
    /// </summary>
    public class OutGaugeDataReader : UDPTelemetryReaderBase<OutGaugeEventArgs>
    {
        public OutGaugeDataReader(int port) : base(port)
        {
        }

        public int Port => UdpPort;

        /// <summary>
        /// The OutGauge listener itself; the managers reach its forward list through it.
        /// </summary>
        public OutGaugeDataReader outGauge => this;

        public List<IPEndPoint> ForwardTargets
        {
            get => UDPForwardTargets;
            set => UDPForwardTargets = value;
        }

        public override OutGaugeEventArgs Convert(byte[] data)
        {
            return new OutGaugeEventArgs(data);
        }
    }
}
