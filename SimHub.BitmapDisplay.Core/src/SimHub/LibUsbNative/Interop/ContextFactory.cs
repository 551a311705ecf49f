using System;

namespace SimHub.LibUsbNative.Interop
{
    /// <summary>
    /// The libusb context shared by the process, opened on first use. IntPtr.Zero (libusb's own
    /// default context) when libusb could not be initialised.
    /// </summary>
    public static class ContextFactory
    {
        private static readonly Lazy<IntPtr> defaultContext = new Lazy<IntPtr>(() =>
        {
            try
            {
                return LibUsbLibrary.Api.libusb_init(out var context) == Result.LIBUSB_SUCCESS ? context : IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                return IntPtr.Zero;
            }
        });

        public static IntPtr DefaultContext => defaultContext.Value;
    }
}
