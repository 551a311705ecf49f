/*
 * Test output levels: None, Min, Max or Zero; None is the default.
 */
namespace SimHub.Plugins.OutputPlugins.Dash
{
    public enum TestMode
    {
        None,
        Min,
        Max,
        Zero
    }
}
