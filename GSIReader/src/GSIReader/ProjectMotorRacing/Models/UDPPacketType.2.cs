/*
 * Byte-sized packet kinds numbered 0–3 by declaration order, so reordering the members changes
 * their values.
 */
namespace GSIReader.ProjectMotorRacing.Models
{
    public enum UDPPacketType : byte
    {
        RaceInfo,
        ParticipantRaceState,
        ParticipantVehicleTelemetry,
        SessionStopped
    }
}
