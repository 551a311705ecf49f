namespace SimHub.LibUsbNative.Interop
{
    /// <summary>
    /// A libusb return code: zero or a positive byte count on success, a negative error otherwise.
    /// The short names are the same codes as the LIBUSB_ ones.
    /// </summary>
    public enum Result
    {
        LIBUSB_SUCCESS = 0,
        LIBUSB_ERROR_IO = -1,
        LIBUSB_ERROR_INVALID_PARAM = -2,
        LIBUSB_ERROR_ACCESS = -3,
        LIBUSB_ERROR_NO_DEVICE = -4,
        LIBUSB_ERROR_NOT_FOUND = -5,
        LIBUSB_ERROR_BUSY = -6,
        LIBUSB_ERROR_TIMEOUT = -7,
        LIBUSB_ERROR_OVERFLOW = -8,
        LIBUSB_ERROR_PIPE = -9,
        LIBUSB_ERROR_INTERRUPTED = -10,
        LIBUSB_ERROR_NO_MEM = -11,
        LIBUSB_ERROR_NOT_SUPPORTED = -12,
        LIBUSB_ERROR_OTHER = -99,

        Success = LIBUSB_SUCCESS,
        Timeout = LIBUSB_ERROR_TIMEOUT,
    }
}
