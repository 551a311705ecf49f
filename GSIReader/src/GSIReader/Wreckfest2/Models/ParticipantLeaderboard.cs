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
        public int lapCurrent;                                      // 01..04

        /// <summary>
        /// Lap the timing data belongs to; it trails lapCurrent for a moment at the line.
        /// </summary>
        public int lapTiming;                                       // 05..08

        /// <summary>
        /// Seconds behind the leader.
        /// </summary>
        public float deltaLeader;                                   // 09..0C

        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 3,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;                                     // 0D..0F
    }
}
