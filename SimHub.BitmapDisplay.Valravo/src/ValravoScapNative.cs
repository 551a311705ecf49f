/*
 * Result codes and status values for the Valravo device bridge. The display service treats only
 * Failed as a frame error and accepts RGB565 as the only pixel format.
 */
namespace SimHub.BitmapDisplay.Valravo
{
    internal enum ScapDeviceResult
    {
        Ok = 0,
        Error = -1,
        Timeout = -2,
        NoSession = -3,
        NoDevice = -4,
        NotConnected = -5,
        NoScreen = -6,
        InvalidArgument = -7
    }

    internal enum ScapFrameResult
    {
        Delivered = 0,
        Dropped = 1,
        Failed = -1
    }

    public enum ScapPixelFormat
    {
        Unknown = 0,
        Rgb565 = 1
    }

    public enum ValravoTunerStatus
    {
        Available,
        Unavailable,
        Error
    }
}
