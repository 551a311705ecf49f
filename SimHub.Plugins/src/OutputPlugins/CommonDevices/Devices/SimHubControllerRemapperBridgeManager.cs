/*
 * Manager for the controller remapper bridge over a generic USB link. GetDriver finds the device,
 * and DisplayCore passes each state to it with the force flag unchanged.
 */
namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
    using LanleLio;
    using TaltaZa.Serial;

    public class SimHubControllerRemapperBridgeManager : USBGenericManager<SimHubControllerRemapperBridge, SimHubControllerRemapperBridgeState>
    {
        public override SimHubControllerRemapperBridge GetDriver()
        {
            // The pair 34952/38776 is tried first. The pair 13817/38776 is tried only when the
            // first lookup returns null, so a device matching the first pair wins when both are
            // present.
            return SimHubControllerRemapperBridge.GetDevice(34952, 38776) ??
			SimHubControllerRemapperBridge.GetDevice(13817, 38776);

        }

        protected override bool DisplayCore(SimHubControllerRemapperBridge device, SimHubControllerRemapperBridgeState state, bool force)
        {
            return device.SendData(state, force);
        }
    }
}
