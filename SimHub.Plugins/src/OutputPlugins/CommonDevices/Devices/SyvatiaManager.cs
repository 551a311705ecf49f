/*
 * Serial manager for the Syvatia haptic. It forwards motor states, lists serial numbers for two
 * product IDs, and reads axis positions from the connected device.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
    using LanleLio;
    using System.Collections.Generic;
    using TaltaZa.Serial;

    public class SyvatiaManager : USBGenericManagerSerial<SyvatiaHaptic, MotorStates>, IHapticManager
    {
        public override SyvatiaHaptic GetDriver()
        {
            // The serial number argument is always null here.
            return SyvatiaHaptic.GetDevice(serialNumber: null);
        }

        protected override bool DisplayCore(SyvatiaHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Both requests share vendor 0x3514 and differ by product ID (0x05, 0x0B).
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(0x3514, 0x05),
                                                            new SerialPortRequest(0x3514, 0x0B));
        }

        public double[] AxisStates()
        {
            // With no device, or a device whose AxisStates is null, a new three-element zero array
            // is returned on each call.
            return Device?.AxisStates ?? new double[3];
        }
    }
}
