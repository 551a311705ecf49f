// Written for the serial dash templates: the "clearscreen" item, which drops what was drawn
// before it in the frame (GLCDTemplateParser); no file declared it.
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class ClearItem : TemplatingCommon.BaseItem
    {
    }
}
