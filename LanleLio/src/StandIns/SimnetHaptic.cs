// Stand-in for the Simnet haptic device driver: the device's protocol is not in the repo, so GetDevice finds no device and nothing is sent.
using System.Drawing;
using LanleLio.Interfaces;

namespace LanleLio
{
    /// <summary>
    /// The pedals and handbrake driver SimnetHapticManager opens: motors, motor configuration and LEDs.
    /// </summary>
    public class SimnetHaptic : IUSBDriver
    {
        private SimnetHaptic()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// The motor configuration the device reported, one per motor.
        /// </summary>
        public MotorConfig[] currentMotorConfig { get; } = { new MotorConfig(), new MotorConfig(), new MotorConfig() };

        /// <summary>
        /// The motor configuration to send, one per motor.
        /// </summary>
        public MotorConfig[] requestedmotorConfig { get; } = { new MotorConfig(), new MotorConfig(), new MotorConfig() };

        public int LedCount { get; }

        public bool LedsPowered { get; }

        public int RequestedLedsCount { get; set; }

        public bool RequestedLedsPowered { get; set; }

        public Color[] LedContent { get; set; }

        /// <summary>
        /// The device's limit per haptic type is not in the repo: the top of the pedals' hardware
        /// range (5 to 105 Hz, SimNetMotorsSettingsProvider) for every type.
        /// </summary>
        public static int MaxFreqForType(SimNetHapticsType type) => 105;

        /// <summary>
        /// No device is found, whatever serial number is asked for: always null.
        /// </summary>
        public static SimnetHaptic GetDevice(SimnetHapticDeviceConfiguration configuration, string requestedSerialNumber) => null;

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

    /// <summary>
    /// Which Simnet device GetDevice looks for (product id) and how its motors are addressed.
    /// </summary>
    public class SimnetHapticDeviceConfiguration
    {
        public SimnetHapticDeviceConfiguration(int productId, int[] motorAddresses, bool usePreciseAddressing = true, int preciseAddressingMask = 0, string usbDescriptionFilter = null)
        {
            ProductId = productId;
        }

        public int ProductId { get; }
    }
}
