/*
 * Byte-backed safety car state, counting up from NoSafetyCar 0 to FormationLap 3.
 */
namespace LorvoTro.F12026.Packets
{
    public enum SafetyCarStatus : byte
    {
        NoSafetyCar = 0,
        Full,
        Virtual,
        FormationLap,
    }
}
