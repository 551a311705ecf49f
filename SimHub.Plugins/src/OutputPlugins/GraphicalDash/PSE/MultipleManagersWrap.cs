using System.Linq;
using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// One LED device reachable through several managers (e.g. its HID protocol, else its legacy serial one):
    /// the managers are asked for a driver in the order given, and the first found is used.
    /// </summary>
    public class MultipleManagersWrap : LedsGenericManager<ILedDriverBase>
    {
        private readonly ILedDeviceManager[] managers;

        public MultipleManagersWrap() : this(new ILedDeviceManager[0])
        {
        }

        public MultipleManagersWrap(params ILedDeviceManager[] managers)
        {
            this.managers = managers;
        }

        public override ILedDriverBase GetDriver()
        {
            // GetDriver is looked up on each manager's runtime type, as LedsGenericManagerAggregatorWithSN does.
            return managers.Select(m => m.GetType().GetMethod(nameof(GetDriver)).Invoke(m, null) as ILedDriverBase).FirstOrDefault(d => d != null);
        }
    }
}
