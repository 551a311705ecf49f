/*
 * Race flag codes stored in one byte, from Blank at 0 to Penalty at 6.
 */
namespace SimHub.Plugins.Devices.Registry.Impl.TurtleBeach.Packets
{
    public enum RaceFlag : byte
    {
        Blank,
        Blue,
        Yellow,
        Black,
        White,
        Checkered,
        Penalty
    }
}
