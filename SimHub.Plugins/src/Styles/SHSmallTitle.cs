/*
 * Content control that only redirects WPF to a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles;

public class SHSmallTitle : ContentControl {
    static SHSmallTitle() {
                DefaultStyleKeyProperty.OverrideMetadata(typeof(SHSmallTitle),
                new FrameworkPropertyMetadata(typeof(SHSmallTitle)));
    }
}
