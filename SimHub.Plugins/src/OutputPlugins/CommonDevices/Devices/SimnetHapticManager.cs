/*
 * Serial managers for Simnet haptic pedals and a Simnet haptic handbrake, sharing one device class
 * and differing only in configuration. Each manager's GetDriver passes its configuration and
 * requested serial number to SimnetHaptic.GetDevice. GetSerialNumbers builds its lookup from
 * vendor 0xCAFE plus that configuration's product ID, so the two device lists stay separate.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using System.Collections.Generic;

    using LanleLio;

    using TaltaZa.Serial;

    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

    /// <summary>
    /// Holds the two shared configurations. Both managers read ProductId from them, so changing an
    /// ID here changes both device opening and serial listing.
    /// </summary>
    internal static class SimnetHapticConfigurations
    {
        /// <summary>
        /// The pedals list three motor addresses in the order 2, 1, 0. The handbrake below sets one
        /// address plus explicit addressing, mask and description-filter values.
        /// </summary>
        public static readonly SimnetHapticDeviceConfiguration Pedals = new(
            productId: 0xA301,
            motorAddresses: [2, 1, 0]);

        // hi id handbrake
        public static readonly SimnetHapticDeviceConfiguration Handbrake = new(
            productId: 0xA401,
            motorAddresses: [0],
            usePreciseAddressing: false,
            preciseAddressingMask: 0x0101,
            usbDescriptionFilter: "Simnet");
    }

    public class SimnetHapticManager : USBGenericManagerSerial<SimnetHaptic, MotorStates>
    {
        public override SimnetHaptic GetDriver()
        {
            // requestedSerialNumber comes from the serial base class, so the chosen serial narrows
            // which pedal device is opened.
            return SimnetHaptic.GetDevice(SimnetHapticConfigurations.Pedals, requestedSerialNumber: requestedSerialNumber);
        }

        protected override bool DisplayCore(SimnetHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // The list holds one request and is turned into an array for the call. Adding more
            // requests to this list would widen the lookup.
            return SerialNumbersStore.GetKnownSerialNumbers(new List<SerialPortRequest>() { new SerialPortRequest(0xCAFE, SimnetHapticConfigurations.Pedals.ProductId), }.ToArray());
        }
    }

    /// <summary>
    /// Same flow as the pedal manager, but bound to the handbrake configuration.
    /// </summary>
    public class SimnetHandbrakeHapticManager : USBGenericManagerSerial<SimnetHaptic, MotorStates>
    {
        public override SimnetHaptic GetDriver()
        {
            return SimnetHaptic.GetDevice(SimnetHapticConfigurations.Handbrake, requestedSerialNumber: requestedSerialNumber);
       }

        protected override bool DisplayCore(SimnetHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Uses the same 0xCAFE vendor value with the handbrake product ID.
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(0xCAFE, SimnetHapticConfigurations.Handbrake.ProductId));
        }
    }
}
