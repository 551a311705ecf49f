/*
 * Receives Furidashi UDP datagrams and marshals each one into a FuridashiPacket_GameData_B struct
 * for FuridashiManager to read.
 */
using GameReaderCommon;
using GameReaderCommon.UDP;
using System;
using System.Runtime.InteropServices;

namespace GSIReader.Furidashi
{
    public class FuridashiReader : UDPTelemetryReaderBase<FuridashiPacket_GameData_B>
    {
        public FuridashiReader(int port) : base(port) { }

        public override FuridashiPacket_GameData_B Convert(byte[] data)
        {
            var structsize = Marshal.SizeOf(typeof(FuridashiPacket_GameData_B));
            // Short datagrams are zero-padded to the struct size, so marshalling stays inside the
            // array and missing trailing fields read as zero.
            if (data.Length < structsize)
            {
                var padded = new byte[structsize];
                Buffer.BlockCopy(data, 0, padded, 0, data.Length);
                data = padded;
            }
            // The array is pinned so its address stays valid during PtrToStructure, then freed
            // straight after.
            var pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);

            var resultingData = (FuridashiPacket_GameData_B)Marshal.PtrToStructure(
               pinnedPacket.AddrOfPinnedObject(), typeof(FuridashiPacket_GameData_B));

            pinnedPacket.Free();
            return resultingData;
        }

        /// <summary>
        /// Adds nothing beyond the base class disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
