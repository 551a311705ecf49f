/*
 * Explicit codes 0 to 5 returned by the wheel LED import; zero means success.
 */
namespace LanleLio.DRAROVIO
{
    public enum DrarovioErrorCode
    {
        kNoError = 0x00,
        kWrongProfileIdx = 0x01,
        kWrongCommandId = 0x02,
        kWrongOptionId = 0x03,
        kInvalidParameter = 0x04,
        kDeviceDoesntExist = 0x05
    }
}
