/*
 * Single-value fan controller manager. GetDriver opens the device via GetDevice, and DisplayCore
 * forwards each value and force flag to the controller's SetOutput.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs.Devices
{
    public class SymProjectsFanControllerV2Manager : USBGenericManager<SymProjectsFanControllerV2, double>
    {
        public override SymProjectsFanControllerV2 GetDriver()
        {
            return SymProjectsFanControllerV2.GetDevice(0x200);
        }

        protected override bool DisplayCore(SymProjectsFanControllerV2 device, double data, bool force)
        {
            return device.SetOutput(data, force);
        }
    }
}
