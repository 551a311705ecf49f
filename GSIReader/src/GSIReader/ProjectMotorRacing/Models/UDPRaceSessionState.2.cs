/*
 * Byte-sized session states numbered 0–2 by declaration order: Inactive, Active, Complete.
 */
namespace GSIReader.ProjectMotorRacing.Models
{
    public enum UDPRaceSessionState : byte
    {
        Inactive,
        Active,
        Complete
    }
}
