/*
 * Supplies the SimCoreUD68Driver for one device: GetDriver passes GetDevice a PhysicalMapper made
 * of LedRangeMap(0, 24) followed by button group maps with first arguments 0 to 13, plus the value
 * 700. SimCoreRD98Manager builds the same shape with fewer entries and 1000.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimCoreINDYManager : LedsGenericManager<SimCoreUD68Driver>
    {
        public override SimCoreUD68Driver GetDriver()
        {
            return (SimCoreUD68Driver)SimCoreUD68Driver.GetDevice(
                  new PhysicalMapper(
                        new LedRangeMap(0, 24),
                        new ButtonGroupMap(0, 4),
                        new ButtonGroupMap(1, 4),
                        new ButtonGroupMap(2, 4),
                        new ButtonGroupMap(3, 4),
                        new ButtonGroupMap(4, 4),
                        new ButtonGroupMap(5, 8),
                        new ButtonGroupMap(6, 8),
                        new ButtonGroupMap(7, 8),
                        new ButtonGroupMap(8, 4),
                        new ButtonGroupMap(9, 4),
                        new ButtonGroupMap(10, 4),
                        new ButtonGroupMap(11, 4),
                        new ButtonGroupMap(12, 4),
                        new ButtonGroupMap(13, 4)
                        ),
                  700);
        }
    }
}
