/*
 * Reads MotoGP18 telemetry over UDP on the given port, turning each datagram into a MotoGP18Packet
 * by copying its raw bytes in the struct's marshalled layout.
 */
using System.Runtime.InteropServices;

namespace GSIReader.MotoGP18
{
    public class MotoGP18Reader : GameReaderCommon.UDP.UDPTelemetryReaderBase<MotoGP18Packet>
    {
        public MotoGP18Reader(int port)
            : base(port)
        {

        }
        public override MotoGP18Packet Convert(byte[] data)
        {
            // Pinning keeps the garbage collector from moving the array while its address is read.
            var h = GCHandle.Alloc(data, GCHandleType.Pinned);
            var vals = (MotoGP18Packet)Marshal.PtrToStructure(
                h.AddrOfPinnedObject(),
                typeof(MotoGP18Packet)
            );
            h.Free();
            return vals;
        }
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
