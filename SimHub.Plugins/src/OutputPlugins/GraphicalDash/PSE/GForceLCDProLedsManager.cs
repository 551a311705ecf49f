/*
 * Binds the generic LED manager to its driver type, whose instance GetDriver gets from the
 * driver's static GetDevice lookup.
 */
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GForceLCDProLedsManager : LedsGenericManager<GForceLCDProLedsDriver>
    {
        public override GForceLCDProLedsDriver GetDriver() => (GForceLCDProLedsDriver)GForceLCDProLedsDriver.GetDevice(512);
    }
}
