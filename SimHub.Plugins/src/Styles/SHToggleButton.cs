/*
 * Two button subclasses, a toggle button and a plain button, that only redirect WPF to default
 * styles keyed to their own types. All of their appearance comes from those styles.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.Styles;

public class SHToggleButton : ToggleButton {
    static SHToggleButton() {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHToggleButton),
            new FrameworkPropertyMetadata(typeof(SHToggleButton)));
    }
}

/// <summary>
/// Plain button that gets its look from its own default style.
/// </summary>
public class SHButtonChromeless : Button {
    static SHButtonChromeless() {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHButtonChromeless),
            new FrameworkPropertyMetadata(typeof(SHButtonChromeless)));
    }
}
