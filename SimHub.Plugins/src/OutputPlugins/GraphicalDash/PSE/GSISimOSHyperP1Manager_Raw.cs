/*
 * Binds the same vendor 13817 and product 4101 as GSISimOSHyperP1Manager, but hands GetDevice a
 * NeutralLedsMapper of 88 instead of grouped maps.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSISimOSHyperP1Manager_Raw
        : GSISimOSManager
    {
        public GSISimOSHyperP1Manager_Raw() : base(13817, 4101) { }

        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            new NeutralLedsMapper(88),
            4101,
            RequestedSerialNumber);
    }
}
