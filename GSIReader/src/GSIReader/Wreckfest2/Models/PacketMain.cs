using System.Runtime.InteropServices;

namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// The player's own packet: session, the player's status, flags, standings and full car data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketMain
    {
        public PacketHeader header;

        public PlayerStatusFlags playerStatusFlags;

        public MarshalFlags marshalFlagsPlayer;

        public ParticipantInfo participantPlayerInfo;

        public ParticipantLeaderboard participantPlayerLeaderboard;

        public Session session;

        public CarFull carPlayer;
    }
}
