/*
 * USB manager for the VNM haptic: GetDriver asks VNMHaptic for a device, and DisplayCore forwards
 * motor states with the force flag.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
    using LanleLio;

    public class VNMHapticManager : USBGenericManager<VNMHaptic, MotorStates>
    {
        public override VNMHaptic GetDriver()
        {
            return VNMHaptic.GetDevice();
        }

        protected override bool DisplayCore(VNMHaptic device, MotorStates data, bool force)
        {
            return device.Motors(data, force);
        }
    }
}
