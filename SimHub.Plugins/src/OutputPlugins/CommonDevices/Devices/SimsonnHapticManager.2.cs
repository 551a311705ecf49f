/*
 * Drives a SimsonnHaptic motor device through the serial-aware USB manager. The driver is fetched
 * by requested serial number, MotorStates frames pass straight to Motors, and serial discovery
 * covers three id pairs.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SimsonnHapticManager : USBGenericManagerSerial<SimsonnHaptic, LanleLio.MotorStates>
    {
        public override SimsonnHaptic GetDriver()
        {
            // The factory is keyed only on requestedSerialNumber, which the serial base manager
            // holds.
            return SimsonnHaptic.GetDevice(requestedSerialNumber);
        }

        protected override bool DisplayCore(SimsonnHaptic device, LanleLio.MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // All three pairs share the first value 56829 and differ only in the second, so every
            // listed serial comes from that group.
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(56829, 24593),
                new SerialPortRequest(56829, 20488),
                new SerialPortRequest(56829, 24594));
        }
    }
}
