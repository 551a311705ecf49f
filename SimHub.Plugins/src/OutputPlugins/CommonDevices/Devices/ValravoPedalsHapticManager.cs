/*
 * Serial manager for Valravo pedals that opens the device through ValravoPedalsHaptic.Create and
 * forwards motor states. It lists no serial numbers.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
    using System.Collections.Generic;

    using LanleLio;

    using TaltaZa.Serial;

    public class ValravoPedalsHapticManager : USBGenericManagerSerial<ValravoPedalsHaptic, MotorStates>
    {
        public override ValravoPedalsHaptic GetDriver()
        {
            // Create yields null when no pedals connect.
            return ValravoPedalsHaptic.Create();
        }

        protected override bool DisplayCore(ValravoPedalsHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }

        public override IEnumerable<string> GetSerialNumbers()
        {
            // Returns an empty sequence, so there are no serial numbers to choose between.
            yield break;
        }
    }
}
