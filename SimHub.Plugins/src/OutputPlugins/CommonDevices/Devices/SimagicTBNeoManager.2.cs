/*
 * Drives the TB Neo haptic unit through the serial-aware manager. It uses the same SimagicHaptic
 * driver and Motors forwarding as the P1000 manager, but a different factory and a single id pair
 * for serial discovery.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SimagicTBNeoManager : USBGenericManagerSerial<SimagicHaptic, LanleLio.MotorStates>
    {
        public override SimagicHaptic GetDriver()
        {
            // GetTBNeo takes the place of GetDevice, and the serial number chosen by the base
            // manager is passed along with 512.
            return SimagicHaptic.GetTBNeo(512, requestedSerialNumber);
        }

        protected override bool DisplayCore(SimagicHaptic device, LanleLio.MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Lists only the serials known for one id pair, which differs from the TBRS manager's
            // pair in its second value only.
            return SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(13936, 2567));
        }
    }
}
