// Written for the SymProjects device registries: the LED manager of the SymProjects DDU10; no file declared it. No file
// names its driver or shows the device's protocol, so it opens the SymProjectsDDU10Driver stand-in (015), which finds no device.
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class SymProjectsDDU10Manager : LedsGenericManager<SymProjectsDDU10Driver>
    {
        public override SymProjectsDDU10Driver GetDriver() => SymProjectsDDU10Driver.GetDevice();
    }
}
