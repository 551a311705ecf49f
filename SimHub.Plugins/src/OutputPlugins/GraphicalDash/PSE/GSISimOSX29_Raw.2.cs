/*
 * Uses the same ids as GSISimOSX29 but with NeutralButtonsMapper(20), which matches that manager's
 * ten repeats of 2.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSISimOSX29_Raw : GSISimOSManager
    {
        public GSISimOSX29_Raw() : base(0x35F9, 0x1006)
        {
        }

        public override LanleLio.GSISimOSDriver GetDriver() => LanleLio.GSISimOSDriver.GetDevice(new LanleLio.Mapper.NeutralButtonsMapper(20), 0x1006, RequestedSerialNumber);
    }
}
