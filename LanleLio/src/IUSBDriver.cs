using System;

namespace LanleLio.Interfaces
{
    /// <summary>
    /// Same members as ILedDriverBase, declared separately, so implementing one does not implement
    /// the other.
    /// </summary>
    public interface IUSBDriver : IDisposable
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
