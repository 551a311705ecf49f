/*
 * Four button modes; AlwaysOn is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules
{
    public enum ButtonsMode
    {
        AlwaysOn,
        AlwaysOnWhenGameIsRunning,
        Advanced,
        Off
    }
}
