/*
 * Selects the LED group for the wheel LED import; values run 1 to 6.
 */
namespace LanleLio.DRAROVIO
{
    public enum LedSetGroup
    {
        kLedSetAll = 1,
        kLedSetRev,
        kLedSetBlinks,
        kLedSetBar,
        kLedSetButtons,
        kLedSetSwitches
    }
}
