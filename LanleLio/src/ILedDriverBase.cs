using System;

namespace LanleLio.Interfaces
{
    /// <summary>
    /// Common methods of all ILedDriver. It allows to pass ILedDriver class and ILedButtonsDriver class and other implementations together in methods
    /// </summary>
    public interface ILedDriverBase : IDisposable
    {
        /// <summary>
        /// True if the device is connected, otherwise false
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Sends to the device the command to clear the leds
        /// </summary>
        void Clear();
    }
}
