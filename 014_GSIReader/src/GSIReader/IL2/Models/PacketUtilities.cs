using System;
using System.Runtime.InteropServices;

namespace GSIReader.IL2.Models
{
    public static class PacketUtilities
    {
        /// <summary>
        /// Lays the packet's leading bytes over T; a packet shorter than T is zero-padded.
        /// </summary>
        public static T ConvertToPacket<T>(byte[] bytes) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            if (bytes.Length < size)
            {
                var padded = new byte[size];
                Buffer.BlockCopy(bytes, 0, padded, 0, bytes.Length);
                bytes = padded;
            }
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
