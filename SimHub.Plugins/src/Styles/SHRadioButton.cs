/*
 * Radio button with its own default style that raises a cancellable Toggling event before checking
 * itself. If any handler sets Cancel, the base toggle is skipped and the button keeps its current
 * state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles;

public class SHRadioButton : RadioButton
{
    static SHRadioButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SHRadioButton),
                new FrameworkPropertyMetadata(typeof(SHRadioButton)));
    }

    public event EventHandler<CheckboxTogglingEventArgs> Toggling;

    protected override void OnToggle()
    {
        // A radio button toggle always checks the button, so NewValue is true.
        CheckboxTogglingEventArgs e = new CheckboxTogglingEventArgs(true);
        Toggling?.Invoke(this, e);
        // Handlers share one args instance, so a Cancel set by any subscriber is honoured.
        if(!e.Cancel)
            base.OnToggle();
    }
}
