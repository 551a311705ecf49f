using System;
using System.Linq;
using PCarsSharedMemory.PC2UDP.Structs;

namespace PCarsSharedMemory.PC2UDP
{
    /// <summary>
    /// The latest packet of each kind that the game sent, plus the driver and vehicle names
    /// gathered from the partial name packets (16 participants each), indexed by participant.
    /// </summary>
    public class PC2UDPTelemetryContainer
    {
        public const int MaxParticipants = 32;

        public sTelemetryData sTelemetryData;
        public sRaceData sRaceData;
        public sParticipantsData sParticipantsData;
        public sTimingsData sTimingsData;
        public sGameStateData sGameStateData;
        public sTimeStatsData? sTimeStatsData;
        public DateTime sTelemetryDataReceived;

        public ParticipantName[] ParticipantsData = new ParticipantName[MaxParticipants];
        public ParticipantName[] ParticipantVehiclesInfo = new ParticipantName[MaxParticipants];

        public PC2UDPTelemetryContainer Clone()
        {
            var res = (PC2UDPTelemetryContainer)MemberwiseClone();
            res.ParticipantsData = ParticipantsData.ToArray();
            res.ParticipantVehiclesInfo = ParticipantVehiclesInfo.ToArray();
            return res;
        }
    }
}
