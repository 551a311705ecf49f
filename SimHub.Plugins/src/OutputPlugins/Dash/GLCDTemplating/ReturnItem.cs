/*
 * Template item with no members of its own beyond the base item.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class ReturnItem : TemplatingCommon.BaseItem
    {
    }
}
