/*
 * Separator that only redirects WPF to a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles;

public class SHStatusBarSeparator : Separator {
    static SHStatusBarSeparator()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHStatusBarSeparator),
            new FrameworkPropertyMetadata(typeof(SHStatusBarSeparator)));
    }
}
