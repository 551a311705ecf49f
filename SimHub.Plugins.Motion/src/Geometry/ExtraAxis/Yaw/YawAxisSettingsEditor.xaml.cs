/*
 * WPF user control that exposes the edited YawAxis through the Axis dependency property;
 * YawAxis.SettingsControl sets that property when it creates the editor.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Yaw;

/// <summary>
///     Interaction logic for YawAxisSettingsEditor.xaml
/// </summary>
public partial class YawAxisSettingsEditor : UserControl
{
    /// <summary>
    /// The default is null until Axis is assigned.
    /// </summary>
    public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(nameof(Axis),
        typeof(YawAxis), typeof(YawAxisSettingsEditor), new PropertyMetadata(default(YawAxis)));

    public YawAxisSettingsEditor()
    {
        InitializeComponent();
    }

    public YawAxis Axis
    {
        get => (YawAxis)GetValue(AxisProperty);
        set => SetValue(AxisProperty, value);
    }
}
