namespace SimHub.LibUsbNative.Interop
{
    /// <summary>
    /// A libusb return code: zero or a positive byte count on success, a negative error otherwise.
    /// </summary>
    public enum Result
    {
        LIBUSB_SUCCESS = 0,
        LIBUSB_ERROR_TIMEOUT = -7,
    }
}
