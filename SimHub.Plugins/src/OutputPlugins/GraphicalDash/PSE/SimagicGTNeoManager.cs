/*
 * Builds a SimagicGTNeoDriver from a fixed 19-entry PhysicalMapper and 2053, and sets
 * ForceRefreshDelaySeconds to 2 for the generic manager.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SimagicGTNeoManager : LedsGenericManager<SimagicGTNeoDriver>
    {
        public override int ForceRefreshDelaySeconds => 2;
        public override SimagicGTNeoDriver GetDriver()
        {
            // Groups 10 to 13 pass 12 where the rest pass 1, and a LedRangeMap(0, 15) sits between
            // groups 13 and 14; the cast passes null through but throws InvalidCastException for
            // another type.
            return (SimagicGTNeoDriver)SimagicGTNeoDriver.GetDevice(new PhysicalMapper(new IMap[] 
            { new ButtonGroupMap(0,1),
                new ButtonGroupMap(1,1), new ButtonGroupMap(2,1), new ButtonGroupMap(3,1), 
                new ButtonGroupMap(4,1), new ButtonGroupMap(5,1), new ButtonGroupMap(6,1), 
                new ButtonGroupMap(7,1), new ButtonGroupMap(8,1), new ButtonGroupMap(9,1), 
                new ButtonGroupMap(10,12), new ButtonGroupMap(11,12), new ButtonGroupMap(12,12), 
                new ButtonGroupMap(13,12), new LedRangeMap(0, 15), new ButtonGroupMap(14,1), 
                new ButtonGroupMap(15,1), new ButtonGroupMap(16,1), new ButtonGroupMap(17,1)
            }),2053);
        }
    }
}
