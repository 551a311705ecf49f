/*
 * Binds two fixed ids to the base manager, typed only on the ILedButtonsDriver interface and
 * overriding nothing.
 */
using LanleLio.Interfaces;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class DRAROVIOManager_Raw : LedsGenericManager<ILedButtonsDriver>
    {
        public DRAROVIOManager_Raw() : base(0x483, 0xA44C)
        {
        }
    }
}
