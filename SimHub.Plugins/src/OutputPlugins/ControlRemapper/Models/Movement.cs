/*
 * Axis travel directions: full range either way, or from center to one end.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public enum Movement
    {
        None,
        MinToMax,
        MaxToMin,
        CenterToMinimum,
        CenterToMax
    }
}
