/*
 * Drives a haptic motor device of type SimnetHaptic through the serial-aware USB manager.
 * GetDriver looks the device up by requested serial number alone, DisplayCore forwards each
 * MotorStates frame to Motors, and GetSerialNumbers reads one id pair from the store.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SimnetHapticManager : USBGenericManagerSerial<SimnetHaptic, LanleLio.MotorStates>
    {
        public override SimnetHaptic GetDriver()
        {
            // This factory takes only the serial number and no 512 argument, unlike the Simagic
            // managers.
            return SimnetHaptic.GetDevice(requestedSerialNumber);
        }

        protected override bool DisplayCore(SimnetHaptic device, LanleLio.MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Serial discovery relies on this one id pair, so units reporting any other pair are
            // not listed.
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(51966, 41729));
        }
    }
}
