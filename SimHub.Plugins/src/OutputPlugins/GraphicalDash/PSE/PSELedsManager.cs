// Written for the Precision Sim Engineering device registries: the manager of the PSE DDU's backplate RGB LEDs; no file
// declared it. No file names its driver or shows which packet ids it takes, so it opens the PSELedsDriver stand-in (015),
// which finds no device.
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class PSELedsManager : LedsGenericManager<PSELedsDriver>
    {
        public override PSELedsDriver GetDriver() => PSELedsDriver.GetDevice();
    }
}
