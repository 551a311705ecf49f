namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum ActionMode
    {
        Default,
        Override
    }
}
