/*
 * Two cycle modes; All is value 0, so it is the default.
 */
namespace SimHub.Plugins.ProfilesCommon
{
    public enum ProfilesCycleMode
    {
        All, CurrentGame
    }
}
