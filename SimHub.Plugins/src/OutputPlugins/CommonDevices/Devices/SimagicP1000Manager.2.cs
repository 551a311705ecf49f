/*
 * Drives a haptic motor unit through the serial-aware USB manager. GetDriver builds the
 * SimagicHaptic device for the requested serial number, DisplayCore forwards each MotorStates
 * frame to its Motors call, and GetSerialNumbers lists the serials the store knows for four id
 * pairs.
 */
using System.Collections.Generic;
using LanleLio;
using TaltaZa.Serial;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SimagicP1000Manager : USBGenericManagerSerial<SimagicHaptic, LanleLio.MotorStates>
    {
        public override SimagicHaptic GetDriver()
        {
            // Passes the inherited requestedSerialNumber along with 512, so the chosen serial
            // reaches the driver factory.
            return SimagicHaptic.GetDevice(512, requestedSerialNumber);
        }

        protected override bool DisplayCore(SimagicHaptic device, LanleLio.MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Queries the store once with all four id pairs; three of them share the first value
            // 13936.
            return SerialNumbersStore.GetKnownSerialNumbers(
                new SerialPortRequest(1155, 1317),
                new SerialPortRequest(13936, 2306),
                new SerialPortRequest(13936, 2307),
                new SerialPortRequest(13936, 2309)
                );
        }
    }
}
