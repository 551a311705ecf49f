/*
 * LED strip kinds for the firmware builder; NEOPIXEL is the zero default.
 */
namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    public enum LedStripKind
    {
        NEOPIXEL,
        PL9823
    }
}
