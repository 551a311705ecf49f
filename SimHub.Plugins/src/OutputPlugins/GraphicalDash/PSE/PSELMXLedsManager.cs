/*
 * Supplies the LED manager whose driver comes from PSELMXLedsDriver.GetDevice with the fixed value
 * 0x200.
 */
using LanleLio;
using LanleLio.Mapper;
using LanleLio.Reports;

using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class PSELMXLedsManager : LedsGenericManager<PSELMXLedsDriver>
    {
        public override PSELMXLedsDriver GetDriver() => PSELMXLedsDriver.GetDevice(0x200);
    }
}
