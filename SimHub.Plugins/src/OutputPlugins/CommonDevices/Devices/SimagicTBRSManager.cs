/*
 * Manager for the Simagic TBRS haptic over serial. It opens the device by requested serial number,
 * forwards motor states with the force flag, and lists known serial numbers for one port request.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using System.Collections.Generic;

    using LanleLio;

    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

    public class SimagicTBRSManager : USBGenericManagerSerial<SimagicHaptic, MotorStates>
    {
        public override SimagicHaptic GetDriver()
        {
            return SimagicHaptic.GetTBRS(serialNumber: requestedSerialNumber);
        }

        protected override bool DisplayCore(SimagicHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Only the second value, 2564, differs from the TB Neo manager's request, so the two
            // managers list separate device sets.
            return SerialNumbersStore.GetKnownSerialNumbers(new TaltaZa.Serial.SerialPortRequest(13936, 2564));
        }
    }
}
