/*
 * Declares two template item types: a text item with expression-valued text and style fields, and
 * a variable item pairing a name expression with a value expression, which ExecuteInternal stores
 * in the context dictionary.
 */
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class TextItem : DrawableItem, ITemplateItem
    {
        public ExpressionValue Text { get;set; }
        public ExpressionValue FontSize { get; set; }
        public ExpressionValue FontType { get; set; }
        public ExpressionValue Format { get; set; }
        public ExpressionValue WordWrap { get; set; }
        public ExpressionValue Align { get ; set ; }
    }

    public class UpdateVariableItem :  BaseItem
    {
        public ExpressionValue Name { get; set; }

        public ExpressionValue Value { get; set; }
    }
}
