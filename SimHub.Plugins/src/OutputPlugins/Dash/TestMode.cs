/*
 * Declares four test modes; None is value 0, so it is the default.
 */
namespace SimHub.Plugins.OutputPlugins.Dash
{
    public enum TestMode
    {
        None, Min, Max, Zero
    }
}
