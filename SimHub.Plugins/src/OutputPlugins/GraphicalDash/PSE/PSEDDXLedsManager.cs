/*
 * Shares PSEDDXLedsDriver with PSEDDRLedsManager. It differs only in its second id, 0xACCA, which
 * it also passes to GetDevice, and in adding 8 to the list.
 */
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class PSEDDXLedsManager : LedsGenericManagerWithSerialNumber<PSEDDXLedsDriver>
    {
        public PSEDDXLedsManager() : base(0x04D8, 0xACCA)
        {
        }

        public override PSEDDXLedsDriver GetDriver() => (PSEDDXLedsDriver)PSEDDXLedsDriver.GetDevice(0xACCA, new[] { 2, 3, 7, 8 }, RequestedSerialNumber);
    }
}
