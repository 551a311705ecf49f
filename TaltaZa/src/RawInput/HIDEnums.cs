
/*
 * Ushort codes for HID usage pages, sized to match the 16-bit usage fields in raw input device
 * info.
 */
namespace TaltaZa.RawInput
{
    public enum HID_USAGE_PAGE : ushort
    {
        GENERIC = 0x01,
        SIMULATION = 0x02,
        VR = 0x03,
        SPORT = 0x04,
        GAME = 0x05,
        KEYBOARD = 0x07,
        LED = 0x08,
        BUTTON = 0x09,
        ORDINAL = 0x0A,
        TELEPHONY = 0x0B,
        CONSUMER = 0x0C,
        DIGITIZER = 0x0D,
        UNICODE = 0x10,
        ALPHANUMERIC = 0x14
    }

    /// <summary>
    /// Usages under the SIMULATION page (0x02); match them only together with that page.
    /// </summary>
    public enum HID_USAGE_SIMULATION : ushort
    {
        RUDDER = 0xBA,
        THROTTLE = 0xBB
    }
}
