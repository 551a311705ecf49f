/*
 * Drives pid 0x1010 through a PhysicalMapper of fourteen ButtonGroupMaps (indices 0 to 13, each
 * with second argument 2), plus one LedRangeMap(0, 23) and one MatrixRangeMap(0, 35). It is the
 * only manager in these files with a matrix map. Like the other GSI managers, it repeats its pid
 * in GetDevice and passes the inherited RequestedSerialNumber.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSISimOSInterlock : GSISimOSManager
    {
        public GSISimOSInterlock() : base(0x35F9, 0x1010)
        {
        }

        public override GSISimOSDriver GetDriver() => GSISimOSDriver.GetDevice(new PhysicalMapper(
                new ButtonGroupMap(0, 2),
                new ButtonGroupMap(1, 2),
                new ButtonGroupMap(2, 2),
                new ButtonGroupMap(3, 2),
                new ButtonGroupMap(4, 2),
                new ButtonGroupMap(5, 2),
                new ButtonGroupMap(6, 2),
                new ButtonGroupMap(7, 2),
                new ButtonGroupMap(8, 2),
                new ButtonGroupMap(9, 2),
                new ButtonGroupMap(10, 2),
                new ButtonGroupMap(11, 2),
                new ButtonGroupMap(12, 2),
                new ButtonGroupMap(13, 2),

                new LedRangeMap(0, 23),
                new MatrixRangeMap(0, 35)), 0x1010, RequestedSerialNumber);

    }
}
