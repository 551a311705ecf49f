namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum IconMode
    {
        Default,
        Override
    }
}
