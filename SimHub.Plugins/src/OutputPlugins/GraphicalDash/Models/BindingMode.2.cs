/*
 * Binding kinds for a property; None is 0, the default for an unset value.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public enum BindingMode
    {
        None,
        Expression,
        Formula,
        Expose,
        ColorGradient
    }
}
