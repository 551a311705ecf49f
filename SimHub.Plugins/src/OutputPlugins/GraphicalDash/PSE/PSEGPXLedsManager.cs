/*
 * Reuses PSEDDXLedsDriver with code 0xF1CA and the list 2, 3, 7. It passes null as the serial
 * number and no ids to the base.
 */
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class PSEGPXLedsManager : LedsGenericManager<PSEDDXLedsDriver>
    {
        public override PSEDDXLedsDriver GetDriver() => (PSEDDXLedsDriver)PSEDDXLedsDriver.GetDevice(0xF1CA, new[] { 2, 3, 7 }, null);
    }
}
