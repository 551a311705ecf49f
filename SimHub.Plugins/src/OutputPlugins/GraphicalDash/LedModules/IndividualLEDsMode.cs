/*
 * Three individual-LED modes; Disabled is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public enum IndividualLEDsMode
    {
        Disabled, Combined, Exclusive
    }
}
