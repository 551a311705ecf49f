using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 16 bytes

    /// <summary>
    /// Standing of one participant.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantLeaderboard
    {
        public byte position;                                       // 00

        /// <summary>
        /// Lap the participant is on.
        /// </summary>
        public ushort lapCurrent;                                   // 01..02

        /// <summary>
        /// Lap the timing data belongs to; it trails lapCurrent for a moment at the line.
        /// </summary>
        public ushort lapTiming;                                    // 03..04

        /// <summary>
        /// Seconds behind the leader.
        /// </summary>
        public float deltaLeader;                                   // 05..08

        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 7,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;                                     // 09..0F
    }
}
