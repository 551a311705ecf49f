// Written for the device registry: the LED manager of the Renvenex Racing 4"/5" dashboard; no file declared it. No file
// names its driver or the ids it is found by, so it opens the Renvenex45DashboardDriver stand-in (015), which finds no device.
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class Renvenex45DashboardManager : LedsGenericManager<Renvenex45DashboardDriver>
    {
        public override Renvenex45DashboardDriver GetDriver() => Renvenex45DashboardDriver.GetDevice();
    }
}
