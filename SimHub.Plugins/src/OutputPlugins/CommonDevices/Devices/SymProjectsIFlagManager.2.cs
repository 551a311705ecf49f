/*
 * Sends frames of LED colours to the IFlag device through the generic USB manager. GetDriver
 * fetches the device with 512, and DisplayCore hands each Color array to SendLeds.
 */
using System.Drawing;
using LanleLio;
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using static SimHub.Plugins.OutputPlugins.CommonDevices.Devices.SymProjectsIFlagManager;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SymProjectsIFlagManager : USBGenericManager<SymProjectsIFlag, Color[]>
    {
        public override SymProjectsIFlag GetDriver()
        {
            return SymProjectsIFlag.GetDevice(512);
        }

        /// <summary>
        /// The Color array goes to SendLeds unchanged; SymProjectsIFlagDevice builds it from an 8x8
        /// matrix driver's result.
        /// </summary>
        protected override bool DisplayCore(SymProjectsIFlag device, Color[] data, bool force)
        {
            return device.SendLeds(data, force);
        }
    }
}
