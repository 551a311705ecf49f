namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum StateToggleMode
    {
        Press,
        Computed
    }
}
