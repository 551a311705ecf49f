using System;

namespace LanleLio.DRAROVIO
{
    /// <summary>
    /// Callback for notification if some property of the device has been changed
    /// </summary>
    /// <param name="deviceID"></param>
    /// <param name="status"></param>
    /// <param name="userData"></param>
    public delegate void DrarovioSettingStatusCallback(uint deviceID, DrarovioOperationStatus status, IntPtr userData);
}
