// Stand-in for the Innato LEDs device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// Stands for the LED driver of the Innato devices (LMP2, DDU, GT30 panel); no file names it, so it is named after the brand.
    /// </summary>
    public class InnatoLedsDriver : ILedDriverBase
    {
        private InnatoLedsDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static InnatoLedsDriver GetDevice() => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
