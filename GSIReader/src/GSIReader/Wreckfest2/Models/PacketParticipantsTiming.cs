using System.Runtime.InteropServices;


namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Timing information data for all participants in the current session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsTiming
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
        /// Participant timing data, one entry per participant slot.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.PARTICIPANTS_MAX
        )]
        public ParticipantTiming[] participantsTiming;

        /// <summary>
        /// Keeps the marshalled length equal to the packet length; excluded from exposure and JSON.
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
