/*
 * Decodes each received datagram straight into a T by copying its bytes onto the struct's
 * marshalled layout; the socket, thread and timing all come from the base reader.
 */
using System;
using System.Runtime.InteropServices;

namespace GameReaderCommon.UDP
{
    public class BinaryUDPReader<T> : UDPTelemetryReaderBase<T>
    {
        public BinaryUDPReader(int port) : base(port)
        {
        }

        public override T Convert(byte[] data)
        {
            // Longer packets are accepted, and only the first Marshal.SizeOf(T) bytes are read.
            if (data == null || data.Length < Marshal.SizeOf(typeof(T)))
            {
                throw new ArgumentException("Packet is shorter than the expected structure size", nameof(data));
            }

            var gch = GCHandle.Alloc(data, GCHandleType.Pinned);
            var result = (T)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
            gch.Free();
            return result;
        }
    }
}
