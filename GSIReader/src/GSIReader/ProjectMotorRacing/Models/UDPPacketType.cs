/*
 * Byte-sized tags naming four packet kinds, numbered 0 through 3.
 */
namespace GSIReader.ProjectMotorRacing.Models
{
    public enum UDPPacketType : byte
    {
        RaceInfo = 0,
        ParticipantRaceState = 1,
        ParticipantVehicleTelemetry = 2,
        SessionStopped = 3,
    }
}
