/*
 * Decodes each UDP datagram as UTF-8 JSON into a Telemetry object, while port handling stays in
 * UDPTelemetryReaderBase.
 */
using GameReaderCommon.UDP;
using Newtonsoft.Json;
using System;
using System.Text;

namespace GSIReader.NascarHeat {
    public class NascarHeatReader : UDPTelemetryReaderBase<Telemetry> {
        public NascarHeatReader(int port) : base(port) {

        }

        public override Telemetry Convert(byte[] data) {
            var result = Encoding.UTF8.GetString(data);
            // Malformed JSON makes JsonConvert throw; the literal null gives null.
            return JsonConvert.DeserializeObject<Telemetry>(result);

        }

        protected override void Dispose(bool disposing) {


            base.Dispose(disposing);
        }
    }
}
