using System.Runtime.InteropServices;


namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Timing sectors data for all participants in the current session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsTimingSectors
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
        /// Participant timing sectors data, one entry per participant slot.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.PARTICIPANTS_MAX
        )]
        public ParticipantTimingSectors[] participantsTimingSectors;

        /// <summary>
        /// Preserves packet size when marshalling; excluded from exposure and serialization.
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
