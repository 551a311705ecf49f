/*
 * Rectangle template item extended with expression values for minimum, maximum and current value,
 * plus reverse and vertical flags.
 */
namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    public class ProgressBarItem : RectangleItem
    {
        public ExpressionValue MinValue { get; set; }
        public ExpressionValue MaxValue { get; set; }
        public ExpressionValue Value { get; set; }
        public ExpressionValue Reverse { get; set; }
        public ExpressionValue Vertical { get; set; }
    }
}
