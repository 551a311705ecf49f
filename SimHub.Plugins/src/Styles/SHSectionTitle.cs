/*
 * A TextBlock subclass that overrides its default style key to its own type, so a theme style
 * keyed by it applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHSectionTitle : TextBlock
    {
        static SHSectionTitle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHSectionTitle),
                new FrameworkPropertyMetadata(typeof(SHSectionTitle)));
        }
    }
}
