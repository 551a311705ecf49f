// Stand-in for the PSE DDU backplate LEDs device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// Stands for the LED driver PSELedsManager opens (the PSE DDU backplate RGB LEDs); no file names it.
    /// </summary>
    public class PSELedsDriver : ILedDriverBase
    {
        private PSELedsDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static PSELedsDriver GetDevice() => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
