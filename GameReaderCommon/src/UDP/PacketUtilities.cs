/*
 * Converts between marshalled structs and byte arrays in both directions, so packets can be built
 * for sending or decoded from received bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace GameReaderCommon
{
    public static class PacketUtilities
    {
        public static byte[] ConvertPacketToByteArray<T>(T packet)
        {
            // The array is sized to the struct's marshalled size, which can differ from its
            // managed size, and unmanaged memory serves as the staging buffer.
            int rawsize = Marshal.SizeOf(packet);
            byte[] rawdatas = new byte[rawsize];
            IntPtr handle = Marshal.AllocHGlobal(rawsize);

            Marshal.StructureToPtr(packet, handle, false);
            Marshal.Copy(handle, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(handle);

            return rawdatas;
        }

        public static T ConvertToPacket<T>(this byte[] bytes)
        {
            if (bytes == null || bytes.Length < Marshal.SizeOf(typeof(T)))
            {
                throw new ArgumentException("Packet is shorter than the expected structure size", nameof(bytes));
            }

            var gch = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var result = (T)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
            gch.Free();
            return result;
        }
    }
}
