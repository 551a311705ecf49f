/*
 * Receives Forza UDP datagrams, drops any whose size differs from the configured length, and
 * marshals the rest into the packet struct T.
 */
using System;
using System.Runtime.InteropServices;
using GameReaderCommon;
using GameReaderCommon.UDP;

namespace GSIReader.ForzaMotorsport7
{
    public class ForzaReader<T> : UDPTelemetryReaderBase<T>
    {
        public int Length { get; }

        public ForzaReader(int port, int length) : base(port)
        {
            OnAcceptBytes += Forzareader_OnAcceptBytes;
            Length = length;
        }

        private void Forzareader_OnAcceptBytes(object sender, byte[] data, AcceptEventArgs e)
        {
            // A Length of 0 or less accepts every size. With a Length of 324, a 311-byte datagram
            // is refused.
            if (Length > 0 && data.Length != Length)
            {
                e.Accept = false;
            }
        }

        public override T Convert(byte[] data)
        {
            var structsize = Marshal.SizeOf(typeof(T));
            // Shorter input is zero-padded to the struct size, so PtrToStructure never reads past
            // the end of the array.
            if (data.Length < structsize)
            {
                var padded = new byte[structsize];
                Buffer.BlockCopy(data, 0, padded, 0, data.Length);
                data = padded;
            }
            // Pinning keeps the array from moving while its raw address is read.
            var pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);

            var resultingData = (T)Marshal.PtrToStructure(
               pinnedPacket.AddrOfPinnedObject(), typeof(T));

            pinnedPacket.Free();

            return resultingData;
        }
    }
}
