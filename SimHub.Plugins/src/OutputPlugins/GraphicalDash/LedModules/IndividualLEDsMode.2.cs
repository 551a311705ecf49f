/*
 * Three LED modes; Disabled is 0, so an unset value means disabled.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public enum IndividualLEDsMode
    {
        Disabled,
        Combined,
        Exclusive
    }
}
