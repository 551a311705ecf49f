/*
 * A subclass of SHInlineInfo that changes only its default style key, so it gets its own themed
 * style while keeping the Text property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SimHub.Plugins.Styles
{
    public class SHInlineInfoNoBorder : SHInlineInfo
    {
        static SHInlineInfoNoBorder()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHInlineInfoNoBorder), new FrameworkPropertyMetadata(typeof(SHInlineInfoNoBorder)));
        }
    }
}
