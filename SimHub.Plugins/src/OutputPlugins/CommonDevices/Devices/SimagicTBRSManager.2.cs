/*
 * Drives the TBRS haptic unit through the serial-aware manager. It shares the SimagicHaptic driver
 * and Motors forwarding with the TB Neo manager, and differs only in the factory it calls and the
 * id pair used for serial discovery.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SimagicTBRSManager : USBGenericManagerSerial<SimagicHaptic, LanleLio.MotorStates>
    {
        public override SimagicHaptic GetDriver()
        {
            // GetTBRS takes the place of GetDevice, and the base manager's requestedSerialNumber
            // is passed along with 512.
            return SimagicHaptic.GetTBRS(512, requestedSerialNumber);
        }

        protected override bool DisplayCore(SimagicHaptic device, LanleLio.MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Known serials come from a single id pair, with 2564 as the second value.
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(13936, 2564));
        }
    }
}
