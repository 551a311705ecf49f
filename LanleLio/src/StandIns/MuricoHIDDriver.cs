// Stand-in for the Murico HID LEDs device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// Stands for the LED driver MuricoHIDManager opens; no file names it.
    /// </summary>
    public class MuricoHIDDriver : ILedDriverBase
    {
        private MuricoHIDDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static MuricoHIDDriver GetDevice() => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
