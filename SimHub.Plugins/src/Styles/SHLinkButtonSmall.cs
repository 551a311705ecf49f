/*
 * A plain Button subclass that overrides its default style key to its own type, so the theme style
 * keyed by that type applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    using System.Security.Policy;

    public class SHLinkButtonSmall : Button
    {
        static SHLinkButtonSmall()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHLinkButtonSmall),
                new FrameworkPropertyMetadata(typeof(SHLinkButtonSmall)));
        }
    }
}
