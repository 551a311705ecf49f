using System.Collections.Generic;
using GSIReader.ProjectMotorRacing.Marshaller;

namespace GSIReader.ProjectMotorRacing.Models
{
    /// <summary>
    /// What the reader has gathered from the game's packets: the session, the player's race state,
    /// lap history and telemetry, and the same per participant, keyed by vehicle id.
    /// </summary>
    public class ProjectMotorRacingTelemetry
    {
        public UDPRaceInfo RaceInfo;
        public UDPParticipantRaceState PlayerRaceState;
        public UDPParticipantRaceStateExtra PlayerRaceStateExtra;
        public UDPVehicleTelemetry PlayerTelemetry;

        public Dictionary<uint, UDPParticipantRaceState> ParticipantsRaceState = new Dictionary<uint, UDPParticipantRaceState>();
        public Dictionary<uint, UDPParticipantRaceStateExtra> ParticipantsRaceStateExtra = new Dictionary<uint, UDPParticipantRaceStateExtra>();
        public Dictionary<uint, UDPVehicleTelemetry> ParticipantsVehicleTelemetry = new Dictionary<uint, UDPVehicleTelemetry>();

        /// <summary>
        /// An empty session with every part present, for previews and before the first packet.
        /// </summary>
        public static ProjectMotorRacingTelemetry CreateDummy()
        {
            return new ProjectMotorRacingTelemetry
            {
                RaceInfo = UdpMarshaller.ReadEmpty<UDPRaceInfo>(),
                PlayerRaceState = UdpMarshaller.ReadEmpty<UDPParticipantRaceState>(),
                PlayerRaceStateExtra = new UDPParticipantRaceStateExtra { LastLapSectorTimes = new float[0], BestLapSectorTimes = new float[0] },
                PlayerTelemetry = UdpMarshaller.ReadEmpty<UDPVehicleTelemetry>()
            };
        }

        /// <summary>
        /// A copy whose dictionaries can be read while the reader goes on filling its own.
        /// </summary>
        public ProjectMotorRacingTelemetry Snapshot()
        {
            return new ProjectMotorRacingTelemetry
            {
                RaceInfo = RaceInfo,
                PlayerRaceState = PlayerRaceState,
                PlayerRaceStateExtra = PlayerRaceStateExtra,
                PlayerTelemetry = PlayerTelemetry,
                ParticipantsRaceState = new Dictionary<uint, UDPParticipantRaceState>(ParticipantsRaceState),
                ParticipantsRaceStateExtra = new Dictionary<uint, UDPParticipantRaceStateExtra>(ParticipantsRaceStateExtra),
                ParticipantsVehicleTelemetry = new Dictionary<uint, UDPVehicleTelemetry>(ParticipantsVehicleTelemetry)
            };
        }
    }
}
