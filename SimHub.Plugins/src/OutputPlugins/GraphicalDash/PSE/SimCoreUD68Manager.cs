/*
 * Builds a SimCore UD68 driver with a neutral 22-LED mapper and 600 ms for
 * however_long_until_you_wish_to_throw_commands_ms.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    //these wheels leds are mapped directly to simhub
    public class SimCoreUD68Manager : LedsGenericManager<SimCoreUD68Driver>
    {
        public override SimCoreUD68Driver GetDriver()
        {
            return SimCoreUD68Driver.GetDevice(new NeutralLedsMapper(ledCount: 22), however_long_until_you_wish_to_throw_commands_ms: 600);
        }
    }
}
