namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum GaugeOrientation
    {
        Horizontal,
        Vertical
    }
}
