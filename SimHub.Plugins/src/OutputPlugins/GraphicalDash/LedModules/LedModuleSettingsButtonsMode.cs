/*
 * Two button modes for LED module settings; AlwaysOn is value 0 and the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public enum LedModuleSettingsButtonsMode
    {
        AlwaysOn,
        OnWhenInGame
    }
}
