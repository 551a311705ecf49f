// Stand-in for the SymProjects DDU10 LEDs device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// Stands for the LED driver SymProjectsDDU10Manager opens; no file names it.
    /// </summary>
    public class SymProjectsDDU10Driver : ILedDriverBase
    {
        private SymProjectsDDU10Driver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static SymProjectsDDU10Driver GetDevice() => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
