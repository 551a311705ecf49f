/*
 * Builds a SimCore STD98 driver from an 8-LED range followed by single-button maps listed in
 * reverse, 7 down to 0. It uses 300 ms for however_long_until_you_wish_to_throw_commands_ms.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimCoreSTD98Manager : LedsGenericManager<SimCoreSTD98Driver>
    {
        public override SimCoreSTD98Driver GetDriver()
        {
 
            return SimCoreSTD98Driver.GetDevice(new PhysicalMapper(
                new LedRangeMap(start: 0, count: 8),
                new ButtonMap(7),
                new ButtonMap(6),
                new ButtonMap(5),
                new ButtonMap(4),
                new ButtonMap(3),
                new ButtonMap(2),
                new ButtonMap(1),
                new ButtonMap(0)
            ), however_long_until_you_wish_to_throw_commands_ms: 300);
        }
    }
}
