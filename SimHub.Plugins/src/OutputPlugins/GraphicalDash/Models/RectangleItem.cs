/*
 * Draws a rectangle item whose designer defaults set a 2-unit border on all four sides before
 * running the base defaults.
 */
using System.ComponentModel;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    [DesignerIcon("/SimHub.Plugins;component/Resources/comp_border.png")]
    public class RectangleItem : DrawableItem {
        [Browsable(false)]
        public bool IsRectangleItem { get { return true; } }

        public override void SetDesignerDefaults() {
            // The border widths are set before base.SetDesignerDefaults runs, so base defaults are
            // applied after them.
            BorderStyle.BorderBottom = 2;
            BorderStyle.BorderTop = 2;
            BorderStyle.BorderLeft = 2;
            BorderStyle.BorderRight = 2;
            base.SetDesignerDefaults();
        }

        [Category("Rectangle")]
        [Browsable(false)]
        public override string ComponentTypeName => "Rectangle";
    }
}
