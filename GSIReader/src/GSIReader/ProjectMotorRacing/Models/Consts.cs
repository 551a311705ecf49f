namespace GSIReader.ProjectMotorRacing.Models
{
    /// <summary>
    /// Layout versions of the game's UDP packets this reader understands; a packet carries its
    /// version as a little-endian ushort right after its type byte.
    /// </summary>
    public static class Consts
    {
        public const ushort RaceInfoVersion = 1;
        public const ushort ParticipantRaceStateVersion = 1;
        public const ushort ParticipantVehicleTelemetryVersion = 1;
        public const ushort SessionStoppedVersion = 1;

        public static bool checkPacketVersion(UDPPacketType packetType, ushort packetVersion)
        {
            switch (packetType)
            {
                case UDPPacketType.RaceInfo: return packetVersion == RaceInfoVersion;
                case UDPPacketType.ParticipantRaceState: return packetVersion == ParticipantRaceStateVersion;
                case UDPPacketType.ParticipantVehicleTelemetry: return packetVersion == ParticipantVehicleTelemetryVersion;
                case UDPPacketType.SessionStopped: return packetVersion == SessionStoppedVersion;
                default: return false;
            }
        }
    }
}
