// Written for the Murico device registry: the LED manager of the Murico Raiden X; no file declared it. No file names its
// driver or shows the device's protocol, so it opens the MuricoHIDDriver stand-in (015), which finds no device.
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class MuricoHIDManager : LedsGenericManager<MuricoHIDDriver>
    {
        public override MuricoHIDDriver GetDriver() => MuricoHIDDriver.GetDevice();
    }
}
