/*
 * Binds vendor 13817, product 4102 like GSISimOSX29, but gives GetDevice a NeutralButtonsMapper of
 * 20 in place of the repeated 2-element group.
 */
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSISimOSX29_Raw
        : GSISimOSManager
    {
        public GSISimOSX29_Raw() : base(13817, 4102) { }

        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            new NeutralButtonsMapper(20),
            4102,
            RequestedSerialNumber);
    }
}
