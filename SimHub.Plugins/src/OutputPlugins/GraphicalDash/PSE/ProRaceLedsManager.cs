/*
 * Supplies the LED manager whose driver comes from ProRaceLedsDriver.GetDevice, called with no
 * arguments.
 */
using LanleLio;
using LanleLio.Mapper;
using LanleLio.Reports;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class ProRaceLedsManager : LedsGenericManager<ProRaceLedsDriver>
    {
        public override ProRaceLedsDriver GetDriver() => ProRaceLedsDriver.GetDevice();
    }
}
