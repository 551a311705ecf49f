/*
 * Three switching modes; LastPerGame is value 0, so it is the default.
 */
namespace SimHub.Plugins.ProfilesCommon
{
    public enum ProfileSwitchingMode
    {
        LastPerGame,
        Last,
        BestMatch
    }
}
