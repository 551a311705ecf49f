/*
 * Code-behind for the front and rear traction-loss settings panel: it exposes the TLFrontRearAxis
 * being edited as the Axis dependency property, default null, which
 * TLFrontRearAxis.SettingsControl sets when building the panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using TaltaZa;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear;

public partial class TLFrontRearAxisSettingsEditor : UserControl
{
    public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(nameof(Axis),
        typeof(TLFrontRearAxis), typeof(TLFrontRearAxisSettingsEditor), new PropertyMetadata(null));

    public TLFrontRearAxisSettingsEditor() => InitializeComponent();

    public TLFrontRearAxis Axis
    {
        get => (TLFrontRearAxis)GetValue(AxisProperty);
        set => SetValue(AxisProperty, value);
    }
}
