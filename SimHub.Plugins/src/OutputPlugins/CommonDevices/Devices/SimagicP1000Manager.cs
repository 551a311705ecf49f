/*
 * Adapts the generic serial USB manager to SimagicHaptic devices: it opens a driver for the
 * requested serial number, passes each MotorStates frame to that driver, and lists known serial
 * numbers for four USB id pairs.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
    using LanleLio;
    using System.Collections.Generic;
    using TaltaZa.Serial;

    public class SimagicP1000Manager : USBGenericManagerSerial<SimagicHaptic, MotorStates>
    {
        /// <summary>
        /// requestedSerialNumber is inherited from the base manager and is passed unchanged to the
        /// factory.
        /// </summary>
        public override SimagicHaptic GetDriver()
        {
            // Uses the general GetDevice factory, not GetTBRS or GetTBNeo.
            return SimagicHaptic.GetDevice(serialNumber: requestedSerialNumber);
        }

        protected override bool DisplayCore(SimagicHaptic device, MotorStates data, bool force)
        {
            // Returns the driver's own Motors result to the base manager and forwards force
            // unchanged.
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Four requests; the last three share one first value.
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(0x483, 0x525),
                                                            new SerialPortRequest(0x3670, 0x902),
                                                            new SerialPortRequest(0x3670, 0x903),
                                                            new SerialPortRequest(0x3670, 0x905));
        }
    }
}
