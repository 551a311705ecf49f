// Written for the device registry: the LED manager of the first GSI Formula Pro Elite (a deprecated entry); no file declared
// it. No file names its driver or the ids it is found by, so it opens the GSIFormulaProEliteDriver stand-in (015), which
// finds no device.
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSIFormulaProEliteManager : LedsGenericManager<GSIFormulaProEliteDriver>
    {
        public override GSIFormulaProEliteDriver GetDriver() => GSIFormulaProEliteDriver.GetDevice();
    }
}
