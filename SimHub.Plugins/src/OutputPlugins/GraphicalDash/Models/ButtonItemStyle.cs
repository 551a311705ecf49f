/*
 * Button behavior, momentary or toggle; Momentary is 0, the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ButtonItemStyle
    {
        Momentary,
        Toggle
    }
}
