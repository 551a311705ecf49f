/*
 * Byte-backed pit state for a car, numbered None 0, Pitting 1, InPitArea 2.
 */
namespace LorvoTro.F12026.Packets
{
    public enum PitStatus : byte
    {
        None = 0,
        Pitting,
        InPitArea
    }
}
