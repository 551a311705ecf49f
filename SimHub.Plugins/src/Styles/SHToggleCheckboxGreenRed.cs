/*
 * Checkbox variant with its own default style and a default height of 20 units. It repeats the
 * same cancellable Toggling logic and reuses CheckboxTogglingEventArgs, so a handler written for
 * one toggle control works for the others.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles;

public class SHToggleCheckboxGreenRed : CheckBox
{
    /// <summary>
    /// The 20-unit default is cast to double to match the registered property type.
    /// </summary>
    public static readonly DependencyProperty CheckBoxHeightProperty = DependencyProperty.Register(nameof(CheckBoxHeight), typeof(double), typeof(SHToggleCheckboxGreenRed), new PropertyMetadata((double)20));

    public static readonly DependencyProperty HideCheckboxProperty =
        DependencyProperty.Register(nameof(HideCheckbox), typeof(bool), typeof(SHToggleCheckboxGreenRed),
            new PropertyMetadata(false));

    public event EventHandler<CheckboxTogglingEventArgs> Toggling;

    protected override void OnToggle()
    {
        // Null counts as unchecked, so NewValue is true unless the box is currently checked.
        CheckboxTogglingEventArgs e = new CheckboxTogglingEventArgs(!IsChecked.GetValueOrDefault());
        Toggling?.Invoke(this, e);
        // If any handler sets Cancel, the base toggle is skipped and IsChecked keeps its value.
        if(!e.Cancel)
            base.OnToggle();
    }

    public double CheckBoxHeight
    {
        get => (double)GetValue(CheckBoxHeightProperty);
        set => SetValue(CheckBoxHeightProperty, value);
    }

    static SHToggleCheckboxGreenRed()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHToggleCheckboxGreenRed),
                new FrameworkPropertyMetadata(typeof(SHToggleCheckboxGreenRed)));
    }

    public bool HideCheckbox {
        get => (bool)GetValue(HideCheckboxProperty);
        set => SetValue(HideCheckboxProperty, value);
    }
}
