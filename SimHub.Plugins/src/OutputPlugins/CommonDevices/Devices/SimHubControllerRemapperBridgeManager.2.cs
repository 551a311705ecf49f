/*
 * Connects the controller remapper bridge driver to the generic USB manager. GetDriver supplies a
 * device fetched with the argument 512, and DisplayCore forwards each bridge state to that device.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SimHubControllerRemapperBridgeManager : USBGenericManager<SimHubControllerRemapperBridge, SimHubControllerRemapperBridgeState>
    {
        public override SimHubControllerRemapperBridge GetDriver()
        {
            return SimHubControllerRemapperBridge.GetDevice(512);
        }

        /// <summary>
        /// Passes the force flag through to SendData and returns the device's own result, so
        /// success or failure comes entirely from the driver.
        /// </summary>
        protected override bool DisplayCore(SimHubControllerRemapperBridge device, SimHubControllerRemapperBridgeState state, bool force)
        {
            return device.SendData(state, force);
        }
    }
}
