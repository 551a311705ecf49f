using System;
using System.Management;
using System.Threading;

namespace TaltaZa
{
    /// <summary>
    /// Tells when devices are plugged or unplugged. DevicesRealTimeChanged is raised on each
    /// system device-change notification; DevicesChanged once a burst of them has settled for a
    /// second. The watch starts with the first use of the class.
    /// </summary>
    public static class USBChangeDetectorService
    {
        private const int SettleMilliseconds = 1000;

        private static readonly Timer settleTimer = new Timer(_ => DevicesChanged?.Invoke(null, EventArgs.Empty));
        private static ManagementEventWatcher watcher;

        public static event EventHandler DevicesChanged;
        public static event EventHandler DevicesRealTimeChanged;

        static USBChangeDetectorService()
        {
            try
            {
                watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent"));
                watcher.EventArrived += (s, e) => OnDeviceChange();
                watcher.Start();
            }
            catch (Exception e)
            {
                // No WMI (not on Windows, or the service is down): no notifications are raised.
                Logger.Log.Warn("Device change notifications are not available: " + e.Message);
                watcher = null;
            }
        }

        private static void OnDeviceChange()
        {
            DevicesRealTimeChanged?.Invoke(null, EventArgs.Empty);
            settleTimer.Change(SettleMilliseconds, Timeout.Infinite);
        }
    }
}
