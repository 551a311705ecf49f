using System.Runtime.InteropServices;


namespace GSIReader.Wreckfest2.Models
{
    // 213 bytes per participant

    /// <summary>
    /// Information data for all participants in the current session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsInfo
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
        /// Participant info, one entry per participant slot.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.PARTICIPANTS_MAX
        )]
        public ParticipantInfo[] participantsInfo;

        /// <summary>
        /// Kept so the marshalled size covers the full packet; not exposed or serialized.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 512,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;
    }
}
