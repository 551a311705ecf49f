using Newtonsoft.Json;

namespace SimHub.Plugins.ProfilesCommon
{
    /// <summary>
    /// CurrentGame cycles only through profiles for the running game.
    /// </summary>
    public enum ProfilesCycleMode
    {
        All,
        CurrentGame
    }

    public enum ProfileSwitchingMode
    {
        /// <summary>
        /// Values are explicit, so they stay stable when stored.
        /// </summary>
        LastPerGame = 0,
        Last = 1,
        BestMatch = 2,
    }
}
