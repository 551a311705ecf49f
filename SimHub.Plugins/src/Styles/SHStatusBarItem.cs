/*
 * Status bar item that only redirects WPF to a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.Styles;

public class SHStatusBarItem : StatusBarItem {
    static SHStatusBarItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHStatusBarItem),
            new FrameworkPropertyMetadata(typeof(SHStatusBarItem)));
    }
}
