/*
 * Reads Forza UDP datagrams and turns each one into the packet type T by copying its bytes into
 * the struct layout through marshalling.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using System;
using System.Runtime.InteropServices;

namespace GSIReader.ForzaMotorsport7
{
    public class Forzareader<T> : UDPTelemetryReaderBase<T>
    {
        public Forzareader(int port) : base(port)
        {
        }

        public override T Convert(byte[] data)
        {
            int size = Marshal.SizeOf(typeof(T));
            // A short datagram is zero-padded to the struct size, so missing trailing fields read
            // as zero. Extra bytes beyond the struct size are never read.
            if (data.Length < size)
            {
                byte[] padded = new byte[size];
                Buffer.BlockCopy(data, 0, padded, 0, data.Length);
                data = padded;
            }
            GCHandle pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);
            T structure = (T)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(T));
            pinnedPacket.Free();
            return structure;
        }

    }
}
