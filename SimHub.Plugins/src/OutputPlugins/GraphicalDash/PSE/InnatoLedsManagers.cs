// Written for the Innato device registries: the LED managers of the Innato LMP2, DDU and GT30 panel; no file declared them.
// No file names their driver or shows the devices' protocol, so they open the InnatoLedsDriver stand-in (015), which finds no device.
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class Innato_LMP2_LedsManager : LedsGenericManager<InnatoLedsDriver>
    {
        public override InnatoLedsDriver GetDriver() => InnatoLedsDriver.GetDevice();
    }

    public class Innato_DDU_LedsManager : LedsGenericManager<InnatoLedsDriver>
    {
        public override InnatoLedsDriver GetDriver() => InnatoLedsDriver.GetDevice();
    }

    public class Innato_GT30Panel_LedsManager : LedsGenericManager<InnatoLedsDriver>
    {
        public override InnatoLedsDriver GetDriver() => InnatoLedsDriver.GetDevice();
    }
}
