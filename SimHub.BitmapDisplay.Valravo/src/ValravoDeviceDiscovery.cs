//
// ValravoDeviceDiscovery.cs
//
// C# wrapper for Valravo Scap device enumeration through scap-device.h.
//

namespace SimHub.BitmapDisplay.Valravo
{
    public static class ValravoDeviceDiscovery
    {
        /// <summary>
        /// By default, waits up to 3000 ms for the native runtime.
        /// </summary>
        public static ValravoDeviceEnumerationResult Enumerate(int timeoutMs = 3000)
        {
            return ScapDeviceBridge.Enumerate(timeoutMs);
        }
    }
}
