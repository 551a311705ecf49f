/*
 * State toggling by press or computed; Press is 0, the default.
 */
namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum StateToggleMode
    {
        Press,
        Computed
    }
}
