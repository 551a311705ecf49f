/*
 * Gap reference, user preference, leader or player; UserPreference is the default 0.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn
{
    public enum GapMode
    {
        UserPreference,
        FromLeader,
        FromPlayer,
    }
}
