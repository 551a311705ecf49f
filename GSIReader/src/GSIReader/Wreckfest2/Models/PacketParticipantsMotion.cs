using System.Runtime.InteropServices;


namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Motion data for all participants in the current session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsMotion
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
        /// Participant motion data, one entry per participant slot.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.PARTICIPANTS_MAX
        )]
        public ParticipantMotion[] participantsMotion;
    }
}
