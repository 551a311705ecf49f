// Written for the serial dash templates: an item whose X and Y shift the drawing origin of
// the items after it (OffsetItem, and GLCDTemplateParser reading one); no file declared it.
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public interface IOffsetItem : ICoordinatesItem, TemplatingCommon.ITemplateItem
    {
    }
}
