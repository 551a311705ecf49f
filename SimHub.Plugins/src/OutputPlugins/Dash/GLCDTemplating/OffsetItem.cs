namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// Positioned template item with no members of its own, tagged as IOffsetItem.
    /// </summary>
    public class OffsetItem : CoordinatesItem, IOffsetItem
    {
    }
}
