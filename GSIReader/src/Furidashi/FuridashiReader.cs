/*
 * Receives Furidashi UDP datagrams and copies each one into a FuridashiPacket_GameData_B through
 * marshalling.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using System;
using System.Runtime.InteropServices;
using TaltaZa;
using System.Windows;

using GameReaderCommon;
using System;
using System.Runtime.InteropServices;
using TaltaZa;
using TaltaZa.Extensions;


namespace GSIReader.Furidashi
{
    public class FuridashiReader : UDPTelemetryReaderBase<FuridashiPacket_GameData_B>
    {
        public FuridashiReader(int port) : base(port)
        {
        }

        public override FuridashiPacket_GameData_B Convert(byte[] data)
        {
            int size = Marshal.SizeOf(typeof(FuridashiPacket_GameData_B));
            // A short datagram is zero-padded so the fields past its end read as zero. Bytes
            // beyond the struct size are ignored.
            if (data.Length < size)
            {
                byte[] padded = new byte[size];
                Buffer.BlockCopy(data, 0, padded, 0, data.Length);
                data = padded;
            }
            // The array is pinned so the garbage collector cannot move it while PtrToStructure
            // reads from its address. The handle is released right after.
            GCHandle pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);
            FuridashiPacket_GameData_B structure = (FuridashiPacket_GameData_B)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(FuridashiPacket_GameData_B));
            pinnedPacket.Free();
            return structure;
        }

        /// <summary>
        /// Adds nothing of its own; it only passes disposal on to the base reader.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
