/*
 * Builds a SimCore UD68 driver for a 12-LED range plus eleven button groups with indexes 0-10,
 * using 1000 ms for however_long_until_you_wish_to_throw_commands_ms.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimCoreRD98Manager : LedsGenericManager<SimCoreUD68Driver>
    {
        public override SimCoreUD68Driver GetDriver()
        {

            // Buttons 4-6 take eight LEDs each and the other eight take four, giving 24 + 32 = 56
            // button LEDs, or 68 with the range.
            return SimCoreUD68Driver.GetDevice(new PhysicalMapper(
                new LedRangeMap(start: 0, count: 12),
                new ButtonGroupMap(index: 0, ledsPerButton: 4),
                new ButtonGroupMap(index: 1, ledsPerButton: 4),
                new ButtonGroupMap(index: 2, ledsPerButton: 4),
                new ButtonGroupMap(index: 3, ledsPerButton: 4),
                new ButtonGroupMap(index: 4, ledsPerButton: 8),
                new ButtonGroupMap(index: 5, ledsPerButton: 8),
                new ButtonGroupMap(index: 6, ledsPerButton: 8),
                new ButtonGroupMap(index: 7, ledsPerButton: 4),
                new ButtonGroupMap(index: 8, ledsPerButton: 4),
                new ButtonGroupMap(index: 9, ledsPerButton: 4),
                new ButtonGroupMap(index: 10, ledsPerButton: 4)
            ), however_long_until_you_wish_to_throw_commands_ms: 1000);
        }
    }
}
