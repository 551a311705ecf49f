// Stand-in for the GSI Formula Pro Elite LEDs device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// Stands for the LED driver GSIFormulaProEliteManager opens (the first GSI Formula Pro Elite); no file names it.
    /// </summary>
    public class GSIFormulaProEliteDriver : ILedDriverBase
    {
        private GSIFormulaProEliteDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static GSIFormulaProEliteDriver GetDevice() => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
