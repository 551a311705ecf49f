/*
 * Builds the driver from a RepeatGroup that repeats ButtonGroupMap(0, 2) ten times. The pid 0x1006
 * is passed again to GetDevice with the requested serial number.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSISimOSX29 : GSISimOSManager
    {
        public GSISimOSX29() : base(0x35F9, 0x1006)
        {
        }
        
        public override LanleLio.GSISimOSDriver GetDriver() => LanleLio.GSISimOSDriver.GetDevice(new LanleLio.Mapper.PhysicalMapper(
            new LanleLio.Mapper.RepeatGroup(new LanleLio.Mapper.ButtonGroupMap(0, 2), 10)), 0x1006, RequestedSerialNumber);
    }
}
