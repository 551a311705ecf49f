/*
 * Change detection result, none, handled or unhandled; None is the default 0.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Render
{
    public enum ChangeDetection
    {
        None,
        Handled,
        Unhandled
    }
}
