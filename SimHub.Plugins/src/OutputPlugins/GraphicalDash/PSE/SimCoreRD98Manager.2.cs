/*
 * Supplies the SimCoreUD68Driver for one device: GetDriver passes GetDevice a PhysicalMapper of
 * LedRangeMap(0, 12) followed by button group maps with first arguments 0 to 10, plus 1000 where
 * SimCoreINDYManager passes 700.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimCoreRD98Manager: LedsGenericManager<SimCoreUD68Driver>
    {
        public override SimCoreUD68Driver GetDriver()
        {
            return (SimCoreUD68Driver)SimCoreUD68Driver.GetDevice(
                  new PhysicalMapper(
                        new LedRangeMap(0, 12), 
                        new ButtonGroupMap(0, 4), 
                        new ButtonGroupMap(1, 4),
                        new ButtonGroupMap(2, 4),
                        new ButtonGroupMap(3, 4),
                        new ButtonGroupMap(4, 8),
                        new ButtonGroupMap(5, 8),
                        new ButtonGroupMap(6, 8),
                        new ButtonGroupMap(7, 4),
                        new ButtonGroupMap(8, 4),
                        new ButtonGroupMap(9, 4),
                        new ButtonGroupMap(10, 4)
                        ),
                  1000);
        }
    }
}
