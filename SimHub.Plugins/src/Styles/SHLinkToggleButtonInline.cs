/*
 * A ToggleButton subclass that overrides its default style key to its own type, so the theme style
 * keyed by that type applies.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.Styles
{
    public class SHLinkToggleButtonInline : ToggleButton
    {
        static SHLinkToggleButtonInline()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHLinkToggleButtonInline),
                new FrameworkPropertyMetadata(typeof(SHLinkToggleButtonInline)));
        }
    }
}
