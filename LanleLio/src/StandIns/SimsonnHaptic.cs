// Stand-in for the Simsonn haptic device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// The motors driver SimsonnHapticManager opens.
    /// </summary>
    public class SimsonnHaptic : IUSBDriver
    {
        private SimsonnHaptic()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found, whatever serial number or product ids are asked for: always null.
        /// </summary>
        public static SimsonnHaptic GetDevice(int motorsCount, string requestedSerialNumber, int[] productIds) => null;

        /// <summary>
        /// Nothing is sent: always false.
        /// </summary>
        public bool Motors(MotorStates states, bool force) => false;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
