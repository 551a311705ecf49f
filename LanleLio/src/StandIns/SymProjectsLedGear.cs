// Stand-in for the SymProjects LED gear device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// The gear display driver SymProjectsLedGearManager opens.
    /// </summary>
    public class SymProjectsLedGear : IUSBDriver
    {
        private SymProjectsLedGear()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static SymProjectsLedGear GetDevice(int pid) => null;

        /// <summary>
        /// Nothing is sent: always false.
        /// </summary>
        public bool SendLeds(string gear, int brightness, bool forceRefresh) => false;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
