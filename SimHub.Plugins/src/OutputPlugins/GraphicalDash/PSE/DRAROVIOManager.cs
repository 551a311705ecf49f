using LanleLio;
using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Both DRAROVIO managers bind vendor 1155 and product 42060 and override nothing, so they differ
    /// only by type.
    /// </summary>
    public class DRAROVIOManager_Raw
        : LedsGenericManager<ILedButtonsDriver>
    {
        public DRAROVIOManager_Raw() : base(1155, 42060) { }
    }

    public class DRAROVIOManagerR295
        : LedsGenericManager<ILedButtonsDriver>
    {
        public DRAROVIOManagerR295() : base(1155, 42060) { }
    }
}
