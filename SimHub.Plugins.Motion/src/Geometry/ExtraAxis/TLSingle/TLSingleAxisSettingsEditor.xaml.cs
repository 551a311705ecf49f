/*
 * Code-behind for the single traction-loss settings panel: it exposes the TLSingleAxis being
 * edited as the Axis dependency property, default null, which TLSingleAxis.SettingsControl sets
 * when building the panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle;

public partial class TLSingleAxisSettingsEditor : UserControl
{
    public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(nameof(Axis),
        typeof(TLSingleAxis), typeof(TLSingleAxisSettingsEditor), new PropertyMetadata(null));

    public TLSingleAxisSettingsEditor() => InitializeComponent();

    public TLSingleAxis Axis
    {
        get => (TLSingleAxis)GetValue(AxisProperty);
        set => SetValue(AxisProperty, value);
    }
}
