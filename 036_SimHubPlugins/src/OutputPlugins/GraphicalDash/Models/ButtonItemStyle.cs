namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum ButtonItemStyle
    {
        Momentary,
        Toggle
    }
}
