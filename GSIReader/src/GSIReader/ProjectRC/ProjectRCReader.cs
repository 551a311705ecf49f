/*
 * Decodes each UDP datagram as UTF-8 JSON into a ProjectRCTelemetry. A null result, such as from
 * the literal null, becomes an empty sample, while malformed JSON throws from DeserializeObject.
 */
using GSIReader.ProjectRC.Models;

using System;
using System.Text;

using GameReaderCommon.UDP;

using Newtonsoft.Json;

namespace GSIReader.ProjectRC
{
    public class ProjectRCReader : UDPTelemetryReaderBase<ProjectRCTelemetry>
    {
        public ProjectRCReader(int port) : base(port)
        {
        }

        public override ProjectRCTelemetry Convert(byte[] data)
        {
            var dataString = UTF8Encoding.UTF8.GetString(data);
            var raw = JsonConvert.DeserializeObject<ProjectRCTelemetry>(dataString)??new ProjectRCTelemetry();
            raw.OriginalJson = dataString;

            return raw;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
