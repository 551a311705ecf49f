/*
 * Receives Kayak VR telemetry on the given UDP port as KayakVRTelemetry packets, through the base
 * binary UDP reader.
 */
using GameReaderCommon.UDP;
using GSIReader.KayakVR.Models;

namespace GSIReader.KayakVR
{
    public class KayakVRReader : BinaryUDPReader<KayakVRTelemetry>
    {

        public KayakVRReader(int port) : base(port)
        {

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }


}
