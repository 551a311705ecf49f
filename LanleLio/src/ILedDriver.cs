using LanleLio.Interfaces;
using System.Drawing;

namespace LanleLio
{
    public interface ILedDriver : ILedDriverBase
    {
        /// <summary>
        /// Send the led data to the device
        /// </summary>
        /// <param name="rGBLedsState">List of rgb colors</param>
        /// <param name="forceRefresh">forces the driver to bypass any cache</param>
        bool SendLeds(Color[] rGBLedsState, bool forceRefresh);
    }
}
