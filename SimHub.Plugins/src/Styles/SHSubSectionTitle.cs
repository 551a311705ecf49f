/*
 * A Label subclass that overrides its default style key to its own type, so the theme style keyed
 * by that type applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{

    public class SHSubSectionTitle : Label
    {
        static SHSubSectionTitle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SHSubSectionTitle),
                new FrameworkPropertyMetadata(typeof(SHSubSectionTitle)));
        }
    }
}
