using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 16 bytes

    /// <summary>
    /// Starts every packet; the reader only accepts packets whose signature is
    /// Const.PINO_SIGNATURE and dispatches on packetType.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader
    {
        public uint signature;                                      // 00..03

        public PacketType packetType;                               // 04

        public GameStatusFlags statusFlags;                         // 05

        /// <summary>
        /// Milliseconds since the session was loaded; packets of one tick share it.
        /// </summary>
        public int sessionTime;                                     // 06..09

        /// <summary>
        /// Milliseconds since the race start; it goes back when a new session starts.
        /// </summary>
        public int raceTime;                                        // 0A..0D

        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 2,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;                                     // 0E..0F
    }
}
