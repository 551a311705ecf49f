/*
 * Turns each UDP datagram into a TrainSimulatorTelemetry by decoding it as UTF-8 JSON.
 */
using GameReaderCommon.UDP;
using Newtonsoft.Json;
using System;
using System.Text;

namespace GSIReader.TrainSimulator
{
    public class TrainSimulatorReader : UDPTelemetryReaderBase<TrainSimulatorTelemetry>
    {
        public TrainSimulatorReader(int port) : base(port)
        {
        }

        public override TrainSimulatorTelemetry Convert(byte[] data)
        {
            string dataString = Encoding.UTF8.GetString(data);
            // The same JSON text is parsed twice: once into typed properties and once into a
            // dictionary, so fields with no matching property are still kept in TelemeryEntries.
            var res = JsonConvert.DeserializeObject<TrainSimulatorTelemetry>(dataString);
            res.TelemeryEntries = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(dataString);
            return res;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
