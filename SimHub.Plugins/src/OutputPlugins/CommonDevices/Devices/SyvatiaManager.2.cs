/*
 * Drives a haptic motor device through the serial-aware manager and also exposes the device's
 * pedal axis positions through IHapticManager. MotorStates frames go to Motors, and AxisStates
 * reads the current positions back from the connected device.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    /// <summary>
    /// Manager for Syvatia haptics, which also exposes pedal axis positions.
    /// </summary>
    public class SyvatiaManager : USBGenericManagerSerial<SyvatiaHaptic, LanleLio.MotorStates>, IHapticManager
    {
        public override SyvatiaHaptic GetDriver()
        {
            return SyvatiaHaptic.GetDevice(512, null);
        }

        protected override bool DisplayCore(SyvatiaHaptic device, LanleLio.MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Two id pairs share the first value 13588 and differ only in the second, 5 and 11.
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(13588, 5),
                                                            new SerialPortRequest(13588, 11)) ;
        }

        /// <summary>
        /// When Device or its AxisStates is null, a fresh three-element zero array is returned
        /// instead, so callers get a three-element array even with no device present.
        /// </summary>
        public double[] AxisStates()
        {
            return Device?.AxisStates ?? new double[3];
        }
    }
}
