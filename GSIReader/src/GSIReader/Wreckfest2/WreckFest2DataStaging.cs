/*
 * Collects the leaderboard, timing and sector packets until all three have arrived at least once.
 * The reader only moves them into the store together when their session times match.
 */
using GSIReader.Wreckfest2.Models;

namespace GSIReader.Wreckfest2
{
    public class WreckFest2DataStaging
    {
        public PacketParticipantsLeaderboard? ParticipantsLeaderboard { get; internal set; }
        public PacketParticipantsTiming? ParticipantsTiming { get; internal set; }
        public PacketParticipantsTimingSectors? ParticipantsTimingSectors { get; internal set; }
        public bool IsReady => ParticipantsLeaderboard != null && ParticipantsTiming != null && ParticipantsTimingSectors != null;
    }
}
