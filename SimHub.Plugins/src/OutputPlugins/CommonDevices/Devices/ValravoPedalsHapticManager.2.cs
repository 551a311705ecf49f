using System.Collections.Generic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    /// <summary>
    /// Manager for Valravo active pedals, which are found through their own API instead of serial
    /// numbers.
    /// </summary>
    public class ValravoPedalsHapticManager : USBGenericManagerSerial<ValravoPedalsHaptic, LanleLio.MotorStates>
    {
        public override ValravoPedalsHaptic GetDriver()
        {
            return ValravoPedalsHaptic.Create();
        }

        protected override bool DisplayCore(ValravoPedalsHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // No serial numbers are listed, since Create picks whichever pedal set is connected.
            yield break;
        }
    }
}
