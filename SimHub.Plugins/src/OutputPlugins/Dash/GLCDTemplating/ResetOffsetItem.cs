/*
 * Positioned template item with no members of its own beyond X and Y.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class ResetOffsetItem : CoordinatesItem
    {
    }
}
