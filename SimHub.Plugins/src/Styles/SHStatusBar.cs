/*
 * Status bar that only redirects WPF to a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.Styles;

public class SHStatusBar : StatusBar {
    static SHStatusBar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHStatusBar),
            new FrameworkPropertyMetadata(typeof(SHStatusBar)));
    }
}
