/*
 * Binds PSEDDXLedsDriver to this manager's ids. GetDevice receives the base's second id again, the
 * list 2, 3, 7 and the inherited RequestedSerialNumber.
 */
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class PSEDDRLedsManager : LedsGenericManagerWithSerialNumber<PSEDDXLedsDriver>
    {
        public PSEDDRLedsManager() : base(0x04D8, 0x9DEF)
        {
        }

        public override PSEDDXLedsDriver GetDriver() => (PSEDDXLedsDriver)PSEDDXLedsDriver.GetDevice(0x9DEF, new[] { 2, 3, 7 }, RequestedSerialNumber);
    }
}
