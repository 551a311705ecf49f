/*
 * Byte values 0 to 2 for a session's state; any other byte still casts without error.
 */
namespace GSIReader.ProjectMotorRacing.Models
{
    public enum UDPRaceSessionState : byte
    {
        Inactive = 0,
        Active = 1,
        Complete = 2,
    }
}
