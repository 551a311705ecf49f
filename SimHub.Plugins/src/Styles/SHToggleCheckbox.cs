/*
 * Checkbox with its own default style, a height option, a hide option and a cancellable Toggling
 * event raised before the check state changes. CheckboxTogglingEventArgs carries the value the box
 * is reported to take and a Cancel flag. If any handler sets that flag, the base toggle is
 * skipped.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles;

public class SHToggleCheckbox : CheckBox {
    /// <summary>
    /// Defaults to 18 units; the literal is cast to double because the registered type is double
    /// and an int default would be rejected.
    /// </summary>
    public static readonly DependencyProperty CheckBoxHeightProperty = DependencyProperty.Register(nameof(CheckBoxHeight), typeof(double), typeof(SHToggleCheckbox), new PropertyMetadata((double)18));

    public static readonly DependencyProperty HideCheckboxProperty =
        DependencyProperty.Register(nameof(HideCheckbox), typeof(bool), typeof(SHToggleCheckbox),
            new PropertyMetadata(false));

    public event EventHandler<CheckboxTogglingEventArgs> Toggling;

    protected override void OnToggle()
    {
        // Null counts as unchecked, so from false or null NewValue is true, and from true it is
        // false.
        CheckboxTogglingEventArgs e = new CheckboxTogglingEventArgs(!IsChecked.GetValueOrDefault());
        Toggling?.Invoke(this, e);
        // Handlers share one args instance, so a Cancel set by any subscriber stops the change.
        if(!e.Cancel)
            base.OnToggle();
    }

    static SHToggleCheckbox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHToggleCheckbox),
                new FrameworkPropertyMetadata(typeof(SHToggleCheckbox)));
    }

    public double CheckBoxHeight
    {
        get => (double)GetValue(CheckBoxHeightProperty);
        set => SetValue(CheckBoxHeightProperty, value);
    }

    public bool HideCheckbox {
        get => (bool)GetValue(HideCheckboxProperty);
        set => SetValue(HideCheckboxProperty, value);
    }
}

/// <summary>
/// Event data shared by the toggle controls. NewValue is fixed at construction; Cancel is the only
/// field handlers can change.
/// </summary>
public class CheckboxTogglingEventArgs : RoutedEventArgs {
    public bool Cancel { get; set; }
    public bool NewValue { get; }

    public CheckboxTogglingEventArgs(bool newValue)
    {
        NewValue = newValue;
    }
}
