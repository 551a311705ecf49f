/*
 * Keeps one SharedCaptureManager per monitor device name. Each is created on first request under a
 * lock and then reused, and nothing removes entries.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace Simhub.Plugins.Motion.Settings
{
    public static class GlobalCapturePool
    {
        private static readonly Dictionary<string, SharedCaptureManager> _managers
            = new Dictionary<string, SharedCaptureManager>();

        public static SharedCaptureManager Get(string deviceName)
        {
            lock (_managers)
            {
                // The check and the insert happen under the same lock, so two callers for one name
                // get the same manager.
                if (!_managers.TryGetValue(deviceName, out var m))
                {
                    m = new SharedCaptureManager(deviceName);
                    _managers[deviceName] = m;
                }
                return m;
            }
        }
    }
}
