namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum LeaderBoardMode
    {
        UserPreference,
        Full,
        PlayerClassOnly
    }
}
