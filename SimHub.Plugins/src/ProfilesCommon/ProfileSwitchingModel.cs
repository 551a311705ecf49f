using Newtonsoft.Json;

namespace SimHub.Plugins.ProfilesCommon
{
    /// <summary>
    /// CurrentGame cycles only through profiles for the running game.
    /// </summary>
    public enum ProfilesCycleMode
    {
        All,
        CurrentGame,
        /// <summary>Another name of All.</summary>
        AllGames = All
    }

    public enum ProfileSwitchingMode
    {
        /// <summary>
        /// Values are explicit, so they stay stable when stored.
        /// </summary>
        LastPerGame = 0,
        Last = 1,
        BestMatch = 2,
        /// <summary>
        /// Another name of LastPerGame: the one profile last active for the game is made current.
        /// </summary>
        SingleActiveProfile = LastPerGame,
    }
}
