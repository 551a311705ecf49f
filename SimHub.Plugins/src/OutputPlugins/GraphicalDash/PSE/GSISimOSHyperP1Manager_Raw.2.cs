/*
 * Uses the same ids as GSISimOSHyperP1Manager but with NeutralLedsMapper(88). 88 equals that
 * manager's 17 × 4 group values plus 20.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSISimOSHyperP1Manager_Raw : GSISimOSManager
    {
        public GSISimOSHyperP1Manager_Raw() : base(0x35F9, 0x1005)
        {
        }

        public override LanleLio.GSISimOSDriver GetDriver() => LanleLio.GSISimOSDriver.GetDevice(new LanleLio.Mapper.NeutralLedsMapper(88),
            0x1005, RequestedSerialNumber);
    }
}
