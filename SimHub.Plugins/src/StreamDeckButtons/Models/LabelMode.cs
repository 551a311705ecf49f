/*
 * Three label modes; Static is value 0, so it is the default.
 */
namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum LabelMode
    {
        Static,
        Dynamic,
        DefaultState,
    }
}
