// Stand-in for the PSE LMX LEDs device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// The LED driver PSELMXLedsManager opens.
    /// </summary>
    public class PSELMXLedsDriver : ILedDriverBase
    {
        private PSELMXLedsDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static PSELMXLedsDriver GetDevice(int pid) => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
