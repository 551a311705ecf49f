/*
 * Three gap modes; UserPreference is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public enum GapMode
    {
        UserPreference,
        FromLeader,
        FromPlayer
    }
}
