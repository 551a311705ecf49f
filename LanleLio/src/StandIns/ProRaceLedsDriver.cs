// Stand-in for the Pro-Race LEDs device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// The LED driver ProRaceLedsManager opens.
    /// </summary>
    public class ProRaceLedsDriver : ILedDriverBase
    {
        private ProRaceLedsDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static ProRaceLedsDriver GetDevice() => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
