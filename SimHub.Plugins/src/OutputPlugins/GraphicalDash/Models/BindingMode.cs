/*
 * Five binding modes; None is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum BindingMode
    {
        None,
        Expression,
        Formula,
        Expose,
        ColorGradient,
    }
}
