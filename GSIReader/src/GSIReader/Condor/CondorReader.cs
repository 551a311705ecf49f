/*
 * Turns each Condor UDP datagram into a CondorTelemetry by matching text lines of the form
 * name=value against the telemetry class's public fields, which the constructor finds once by
 * reflection.
 */
using GSIReader.Condor.Models;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

using TaltaZa.Extensions;

namespace GSIReader.Condor
{
    public class CondorReader : GameReaderCommon.UDP.UDPTelemetryReaderBase<CondorTelemetry>
    {
        private Dictionary<string, FieldInfo> fields;
        
        public CondorReader(int port) : base(port)
        {
            // Keys are the exact, case-sensitive field names, so a renamed field stops being
            // filled.
            fields = typeof(CondorTelemetry).GetFields(BindingFlags.Public | BindingFlags.Instance).ToDictionary(i => i.Name);
        }

        public override double PauseDelaySeconds { get => 0.5; }

        public override CondorTelemetry Convert(byte[] data)
        {
            var dataString = UTF8Encoding.UTF8.GetString(data);
            // Empty entries are dropped, so CRLF pairs and blank lines yield no lines to check.
            var dataLines = dataString.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            CondorTelemetry condorTelemetry = new CondorTelemetry();
            foreach (var dataLine in dataLines)
            {
                
                var splitted = dataLine.Split('=');
                // Lines without exactly one '=' and names with no matching field are skipped; a
                // known name with a non-numeric value makes float.Parse throw.
                if (splitted.Length == 2)
                {
                    var field = fields.GetValueOrDefault(splitted[0]);

                    if (field != null)
                    {
                        field.SetValue(condorTelemetry, float.Parse(splitted[1], CultureInfo.InvariantCulture));
                    }
                }
            }

            // time is in hours: 1.5 becomes 5,400,000 ms, replacing any timeMs value read from the
            // text.
            condorTelemetry.timeMs = condorTelemetry.time*60*60*1000;
            condorTelemetry.OriginalString = dataString;

            return condorTelemetry;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
