/*
 * Builds a SimCore UD68 driver whose mapper puts a 24-LED range first, then fourteen button groups
 * with indexes 0-13. It sets however_long_until_you_wish_to_throw_commands_ms to 700.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimCoreINDYManager : LedsGenericManager<SimCoreUD68Driver>
    {
        public override SimCoreUD68Driver GetDriver()
        {

            // Buttons 5-7 take eight LEDs each and the other eleven take four, so the button
            // groups cover 3×8 + 11×4 = 68 LEDs, or 92 with the range.
            return SimCoreUD68Driver.GetDevice(new PhysicalMapper(
                new LedRangeMap(start: 0, count: 24),
                new ButtonGroupMap(index: 0, ledsPerButton: 4),
                new ButtonGroupMap(index: 1, ledsPerButton: 4),
                new ButtonGroupMap(index: 2, ledsPerButton: 4),
                new ButtonGroupMap(index: 3, ledsPerButton: 4),
                new ButtonGroupMap(index: 4, ledsPerButton: 4),
                new ButtonGroupMap(index: 5, ledsPerButton: 8),
                new ButtonGroupMap(index: 6, ledsPerButton: 8),
                new ButtonGroupMap(index: 7, ledsPerButton: 8),
                new ButtonGroupMap(index: 8, ledsPerButton: 4),
                new ButtonGroupMap(index: 9, ledsPerButton: 4),
                new ButtonGroupMap(index: 10, ledsPerButton: 4),
                new ButtonGroupMap(index: 11, ledsPerButton: 4),
                new ButtonGroupMap(index: 12, ledsPerButton: 4),
                new ButtonGroupMap(index: 13, ledsPerButton: 4)
            ), however_long_until_you_wish_to_throw_commands_ms: 700);
        }
    }
}
