/*
 * Hold modes numbered 0 to 2, with Unknown fixed at 999.
 */
namespace GameReaderCommon.Enums
{
    public enum HoldMode
    {
        Light,
        Adaptive,
        Fat,
        Unknown = 999
    }
}
