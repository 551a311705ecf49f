/*
 * Label modes, static, dynamic or default state; Static is 0, the default.
 */
namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum LabelMode
    {
        Static,
        Dynamic,
        DefaultState
    }
}
