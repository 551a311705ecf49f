/*
 * Gives this button variant its own default style key, so a theme style keyed by its type applies.
 */
using System.Windows;

namespace SimHub.Plugins.Styles
{
    public class SHButtonSecondary : SHButtonBase
    {
        static SHButtonSecondary()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHButtonSecondary),
                new FrameworkPropertyMetadata(typeof(SHButtonSecondary)));
        }
    }
}
