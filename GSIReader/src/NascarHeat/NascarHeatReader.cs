/*
 * Receives Nascar Heat telemetry over UDP, and Convert decodes each datagram as UTF-8 JSON into
 * Telemetry; SRXTheGame reuses NascarHeat4Manager unchanged.
 */
using GameReaderCommon.UDP;
using Newtonsoft.Json;
using System;
using System.Text;


namespace GSIReader.NascarHeat
{
    public class NascarHeatReader : UDPTelemetryReaderBase<Telemetry>
    {
        public NascarHeatReader(int port) : base(port) { }

        public override Telemetry Convert(byte[] data)
        {

            return JsonConvert.DeserializeObject<Telemetry>(Encoding.UTF8.GetString(data));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
    
    public class SRXTheGame:NascarHeat4Manager
    {
    }
}
