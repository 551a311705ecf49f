/*
 * Manager for an LED flag device: it obtains the driver through the device's GetDevice lookup and
 * forwards each Color array to SendLeds, leaving scheduling to the generic base class.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SymProjectsIFlagManager : USBGenericManager<SymProjectsIFlag, Color[]>
    {
        public override SymProjectsIFlag GetDriver()
        {
            return SymProjectsIFlag.GetDevice(512);
        }
        protected override bool DisplayCore(SymProjectsIFlag device, Color[] data, bool force)
        {
            return device.SendLeds(data, force);
        }
    }
}
