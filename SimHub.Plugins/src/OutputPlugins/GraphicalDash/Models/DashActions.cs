/*
 * Explicit values: Unset is 0, no member has 3, ActionC is 4, ActionD is 5, and the screen actions
 * are 6 to 8.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum DashActions
    {
        Unset = 0,

        ActionA = 1,
        ActionB = 2,
        ActionC = 4,
        ActionD = 5,

        PreviousScreen = 6,
        NextScreen = 7,
        FirstScreen = 8,
    }
}
