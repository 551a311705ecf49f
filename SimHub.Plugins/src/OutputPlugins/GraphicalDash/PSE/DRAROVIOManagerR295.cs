using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Same vendor and product ids as DRAROVIOManager_Raw; the two differ only by type.
    /// </summary>
    public class DRAROVIOManagerR295 : LedsGenericManager<ILedButtonsDriver>
    {
        public DRAROVIOManagerR295() : base(0x483, 0xA44C)
        {
        }
    }
}
