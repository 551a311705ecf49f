/*
 * A plain Button subclass that overrides its default style key to its own type, so the theme style
 * keyed by that type applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    using System.Security.Policy;

    public class SHLinkButton : Button
    {
        static SHLinkButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHLinkButton),
                new FrameworkPropertyMetadata(typeof(SHLinkButton)));
        }
    }
}
