/*
 * Gives this button variant its own default style key, so a theme style keyed by its type applies.
 */
using System.Windows;

namespace SimHub.Plugins.Styles
{
    public class SHButtonPrimary : SHButtonBase
    {
        static SHButtonPrimary()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHButtonPrimary),
                new FrameworkPropertyMetadata(typeof(SHButtonPrimary)));
        }
    }
}
