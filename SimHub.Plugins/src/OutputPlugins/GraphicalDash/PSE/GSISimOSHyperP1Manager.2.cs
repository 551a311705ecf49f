/*
 * Builds the driver for pid 0x1005 from a PhysicalMapper of seventeen ButtonGroupMaps, indices 0
 * to 16, each with second argument 4, followed by LedRangeMap(0, 20). The same pid is repeated in
 * GetDevice together with RequestedSerialNumber. That property stays null unless
 * SetRequestedSerialNumber ran while ShowGSISerialNumbers() returned true.
 * GSISimOSHyperP1Manager_Raw uses the same ids without this layout.
 */
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSISimOSHyperP1Manager : GSISimOSManager
    {
        public GSISimOSHyperP1Manager() : base(0x35F9, 0x1005)
        {
        }

        public override GSISimOSDriver GetDriver() => GSISimOSDriver.GetDevice(new PhysicalMapper(
                   new ButtonGroupMap(0, 4),
                   new ButtonGroupMap(1, 4),
                   new ButtonGroupMap(2, 4),
                   new ButtonGroupMap(3, 4),
                   new ButtonGroupMap(4, 4),
                   new ButtonGroupMap(5, 4),
                   new ButtonGroupMap(6, 4),
                   new ButtonGroupMap(7, 4),
                   new ButtonGroupMap(8, 4),
                   new ButtonGroupMap(9, 4),
                   new ButtonGroupMap(10, 4),
                   new ButtonGroupMap(11, 4),
                   new ButtonGroupMap(12, 4),
                   new ButtonGroupMap(13, 4),
                   new ButtonGroupMap(14, 4),
                   new ButtonGroupMap(15, 4),
                   new ButtonGroupMap(16, 4),
                   new LedRangeMap(0, 20)), 0x1005, RequestedSerialNumber);

    }
}
