using System.Runtime.InteropServices;
using System.Text;

namespace LorvoTro.WRC23
{
    /// <summary>
    /// Start of every datagram of the wrc_simhub structure: 17 bytes, of which the four-character
    /// packet code, the packet counter and the two-byte structure version are used.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.None, Pack = 1)]
    public struct WRC23Header
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] packet_4cc; // 4
        public ulong packet_uid; // 8
        public ushort packet_version; // 2

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] reserved; // 3 (unused)

        /// <summary>
        /// The packet code as text, e.g. "SESU" for a session update.
        /// </summary>
        public string Get4CC()
        {
            return packet_4cc == null ? null : Encoding.ASCII.GetString(packet_4cc);
        }
    }
}
