/*
 * Turns each received UDP datagram into an FSStatus by decoding it as UTF-8 JSON. The listening
 * port goes to the base class, and Dispose only forwards to it.
 */
using GameReaderCommon.UDP;
using System;
using System.Text;
using GameReaderCommon;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace GSIReader.FlightSimulator
{
    public class FlightSimulatorReader : UDPTelemetryReaderBase<FSStatus>
    {
        public FlightSimulatorReader(int port) : base(port)
        {
        }

        public override FSStatus Convert(byte[] data)
        {
            return JsonConvert.DeserializeObject<FSStatus>(Encoding.UTF8.GetString(data));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
