/*
 * Receives UDP telemetry for one external sim, validates each datagram with the manifest-driven
 * parser, and accepts packets from one emitter at a time. The base reader's OnAcceptBytes filter
 * decides first. Accepted packets then reach Convert, which ticks the frequency meter and parses
 * the telemetry.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using SimHub.Plugins.ExternalSims.Fields;
using SimHub.Plugins.ExternalSims.Parser;
using System;

namespace SimHub.Plugins.ExternalSims.Runtime
{
    using ExternalSimTelemetry = Parser.ExternalSimTelemetry;
    using AcceptEventArgs = GameReaderCommon.UDP.AcceptEventArgs;

    public class ExternalSimUDPReader : UDPTelemetryReaderBase<ExternalSimTelemetry>
    {
        private DateTime lastAcceptedPacket;
        /// <summary>
        /// An emitter id of 0 means no emitter is locked yet.
        /// </summary>
        private ulong lastAcceptedEmitter = 0;

        /// <summary>
        /// An explicit port overrides the manifest's default UDP port.
        /// </summary>
        public ExternalSimUDPReader(ExternalSimManifest manifest, int? port = null) : base(port ?? manifest.DefaultUDPPort)
        {
            Manifest = manifest;
            Parser = new ExternalSimTelemetryParser(manifest);
            OnAcceptBytes += ExternalGameUDPReader_OnAcceptBytes;
        }

        public ulong PacketCounter { get; private set; }

        public ulong PacketValidCounter { get; private set; }

        protected override ISHUdpClient CreateClient(int port)
        {
            return new SharedSHUdpClient(port, 256);
        }

        public ParseStatus LastStatus { get; private set; }

        public PacketFrequencyMeter Frequency { get; } = new PacketFrequencyMeter();
        /// <summary>
        /// Counts every packet, rejects invalid ones, then locks onto the first valid emitter.
        /// Another emitter is accepted only after the locked one has been silent for more than one
        /// second. If emitter A last sent at t=0 and B sends at t=0.5 s, B is dropped; if B sends
        /// at t=1.2 s, B takes over.
        /// </summary>
        private void ExternalGameUDPReader_OnAcceptBytes(object sender, byte[] data, AcceptEventArgs e)
        {
            var res = Parser.GetStatus(data);
            LastStatus = res.Item1;
            PacketCounter++;
            if (res.Item1 != ParseStatus.Valid)
            {
                e.Accept = false;
                return;
            }
            // Valid packets are counted even when a different emitter then causes them to be
            // rejected.
            PacketValidCounter++;
            var now = DateTime.UtcNow;
            var id = res.Item2.EmitterInstanceId;
            // A packet whose emitter reports id 0 is accepted but leaves the lock unset.
            if (lastAcceptedEmitter == 0)
            {
                lastAcceptedEmitter = id;
                lastAcceptedPacket = now;
                e.Accept = true;
                return;
            }
            if (id == lastAcceptedEmitter)
            {
                lastAcceptedPacket = now;
                e.Accept = true;
                return;
            }
            var delta = now - lastAcceptedPacket;
            if (delta.TotalSeconds > 1)
            {
                lastAcceptedEmitter = id;
                lastAcceptedPacket = now;
                e.Accept = true;
                return;
            }
            e.Accept = false;
        }

        public ExternalSimManifest Manifest { get; }
        public ExternalSimTelemetryParser Parser { get; }
        public override ExternalSimTelemetry Convert(byte[] data)
        {
            Frequency.Tick();
            return Parser.Parse(data).Telemetry;
        }
    }
}
