/*
 * Four button modes; AlwaysOn is 0 and therefore the default value.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public enum ButtonsMode
    {
        AlwaysOn,
        AlwaysOnWhenGameIsRunning,
        Advanced,
        Off,
    }
}
