using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    // 21 bytes per participant

    /// <summary>
    /// Damage data for all participants in the current session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsDamage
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
        /// Damage data, one entry per participant slot.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.PARTICIPANTS_MAX
        )]
        public ParticipantDamage[] participantsDamage;

        /// <summary>
        /// Trailing reserved bytes are still read so the struct size matches the whole packet;
        /// hidden from display and JSON.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = 256,
            ArraySubType = UnmanagedType.U1
        )]
        [GameReaderCommon.DoNotExpose]
        [Newtonsoft.Json.JsonIgnore]
        public byte[] reserved;
    }
}
