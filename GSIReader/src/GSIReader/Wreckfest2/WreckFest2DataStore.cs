/*
 * Keeps the latest decoded packet of each Wreckfest 2 type, each nullable until its first arrival.
 * IsReady is true only once all seven are present. ToData flattens the store into a WreckFest2Data
 * of plain structs. The reader replaces the whole store when a new session starts or the
 * connection restarts, so no stale packets remain.
 */
using GSIReader.Wreckfest2.Models;
using System.Collections.Generic;

namespace GSIReader.Wreckfest2
{
    public class WreckFest2DataStore
    {
        public PacketMain? Main { get; set; }
        public PacketParticipantsLeaderboard? ParticipantsLeaderboard { get; internal set; }
        public PacketParticipantsTiming? ParticipantsTiming { get; internal set; }
        public PacketParticipantsTimingSectors? ParticipantsTimingSectors { get; internal set; }
        public PacketParticipantsMotion? ParticipantsMotion { get; internal set; }
        public PacketParticipantsInfo? ParticipantsInfo { get; internal set; }
        public PacketParticipantsDamage? ParticipantsDamage { get; internal set; }

        public WreckFest2Data ToData()
        {
            // GetValueOrDefault turns any missing packet into a zeroed struct, so ToData works
            // even when IsReady is false.
            return new WreckFest2Data()
            {
                Main = Main.GetValueOrDefault(),
                ParticipantsLeaderboard = ParticipantsLeaderboard.GetValueOrDefault(),
                ParticipantsTiming = ParticipantsTiming.GetValueOrDefault(),
                ParticipantsTimingSectors = ParticipantsTimingSectors.GetValueOrDefault(),
                ParticipantsMotion = ParticipantsMotion.GetValueOrDefault(),
                ParticipantsInfo = ParticipantsInfo.GetValueOrDefault(),
                ParticipantsDamage = ParticipantsDamage.GetValueOrDefault(),
            };
        }

        public bool IsReady => Main != null && ParticipantsLeaderboard != null && ParticipantsTiming != null && ParticipantsTimingSectors != null && ParticipantsMotion != null && ParticipantsInfo != null && ParticipantsDamage != null;
    }
}
