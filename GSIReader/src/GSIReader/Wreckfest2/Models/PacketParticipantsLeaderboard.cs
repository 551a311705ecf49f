using System.Runtime.InteropServices;


namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Leaderboard information data for all participants in the current session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsLeaderboard
    {
        /// <summary>
        /// Packet header.
        /// </summary>
        public PacketHeader header;
        /// <summary>
        /// Participant visibility flag.
        /// </summary>
        public ParticipantVisibility participantVisibility;
        /// <summary>
        /// Participant leaderboard data, one entry per participant slot.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.PARTICIPANTS_MAX
        )]
        public ParticipantLeaderboard[] participantsLeaderboard;

        /// <summary>
        /// Trailing block keeps the struct size equal to the packet size; hidden from plugin output
        /// and JSON.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 64,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;
    }
}
