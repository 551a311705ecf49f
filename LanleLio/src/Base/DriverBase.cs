using LanleLio.Mapper;
using System.Linq;

namespace LanleLio.Base
{
    /// <summary>
    /// What every device driver shares: the connection flag, the serial number it was found under, and
    /// the last LED state sent, against which a new one is compared before anything is written.
    /// </summary>
    public abstract class DriverBase
    {
        /// <summary>
        /// True from construction on; a driver sets it to false when its device fails to open, or a
        /// read or write fails.
        /// </summary>
        public bool IsConnected { get; protected set; } = true;

        /// <summary>
        /// Serial number of the connected device, set by the driver's GetDevice; null when unknown.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Firmware version the device reported, as the driver read it; null when unknown.
        /// </summary>
        public string FirmwareVersion { get; protected set; }

        /// <summary>
        /// True when both arrays hold the same bytes.
        /// </summary>
        protected bool ByteArrayCompare(byte[] b1, byte[] b2)
        {
            if (b1 == null || b2 == null)
            {
                return b1 == b2;
            }
            return b1.Length == b2.Length && b1.SequenceEqual(b2);
        }

        protected LedDeviceStateComparer stateComparer = new LedDeviceStateComparer();
    }
}
