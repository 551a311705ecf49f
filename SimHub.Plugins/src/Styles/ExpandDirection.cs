/*
 * Expansion axis, horizontal or vertical; Horizontal is 0, the default.
 */
namespace SimHub.Plugins.Styles
{
    public enum ExpandDirection
    {
        Horizontal,
        Vertical
    }
}
