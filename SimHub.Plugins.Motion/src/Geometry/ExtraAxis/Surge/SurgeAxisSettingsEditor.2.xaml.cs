/*
 * WPF editor for a surge axis. SurgeAxis.SettingsControl puts the axis on each new editor through
 * the SurgeAxis dependency property, which makes the axis available to WPF data binding.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;

/// <summary>
/// Logique d'interaction pour SurgeAxisSettingsEditor.xaml
/// </summary>
public partial class SurgeAxisSettingsEditor : UserControl
{
    public static readonly DependencyProperty SurgeAxisProperty =
        DependencyProperty.Register(nameof(SurgeAxis), typeof(SurgeAxis), typeof(SurgeAxisSettingsEditor));

    public SurgeAxisSettingsEditor()
    {
        InitializeComponent();
    }

    public SurgeAxis SurgeAxis
    {
        get => (SurgeAxis)GetValue(SurgeAxisProperty);
        set => SetValue(SurgeAxisProperty, value);
    }

}
