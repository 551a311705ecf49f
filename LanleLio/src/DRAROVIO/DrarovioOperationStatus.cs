/*
 * Statuses returned by the settings-save import; implicit values start at zero.
 */
namespace LanleLio.DRAROVIO
{
    public enum DrarovioOperationStatus
    {
        kSuccess,
        kBusy,
        kError,
        kNoDevice
    }
}
