/*
 * Turns each UDP datagram into a DCSTelemetry by decoding UTF-8 and deserializing the JSON,
 * falling back to an empty object if that yields null. It then drops wingmen without an ordered
 * task and keeps the decoded text in OriginalJson.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using GSIReader.DCS.Models;
using Newtonsoft.Json;
using System.Linq;
using System.Text;

namespace GSIReader.FlightSimulator
{
    public class DCSReader : UDPTelemetryReaderBase<DCSTelemetry>
    {
        public DCSReader(int port) : base(port)
        {
        }

        public override DCSTelemetry Convert(byte[] data)
        {
            string json = Encoding.UTF8.GetString(data);
            var res = JsonConvert.DeserializeObject<DCSTelemetry>(json) ?? new DCSTelemetry();
            // WingInfo stays null when the packet has none; null entries are removed along with
            // those lacking ordered_task.
            res.WingInfo = res.WingInfo?.Where(i => i?.ordered_task != null).ToArray();
            res.OriginalJson = json;
            return res;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
