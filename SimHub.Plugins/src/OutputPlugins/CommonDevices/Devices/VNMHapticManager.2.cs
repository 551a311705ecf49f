/*
 * Drives a VNMHaptic motor device through the generic USB manager. The factory takes no arguments,
 * and each MotorStates frame is forwarded to Motors.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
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
