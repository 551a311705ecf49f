// Stand-in for the Renvenex Racing 4"/5" dashboard LEDs device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// Stands for the LED driver Renvenex45DashboardManager opens; no file names it.
    /// </summary>
    public class Renvenex45DashboardDriver : ILedDriverBase
    {
        private Renvenex45DashboardDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static Renvenex45DashboardDriver GetDevice() => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
