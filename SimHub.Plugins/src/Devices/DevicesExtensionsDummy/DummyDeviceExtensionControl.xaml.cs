/*
 * Code-behind for the sample extension's settings view; the settings object is held in a
 * dependency property so the view's bindings see whatever CreateSettingControl assigns.
 */
using System.Windows;

namespace SimHub.Plugins.Devices.DevicesExtensionsDummy;

/// <summary>
/// Interaction logic for DummyDeviceExtensionControl.xaml
/// </summary>
public partial class DummyDeviceExtensionControl
{
    /// <summary>
    /// Registered without metadata, so the default value is null.
    /// </summary>
    public static readonly DependencyProperty DummyExtensionSettingsProperty = DependencyProperty.Register(
        nameof(DummyExtensionSettings), typeof(DummyExtensionSettings), typeof(DummyDeviceExtensionControl));

    public DummyDeviceExtensionControl()
    {
        InitializeComponent();
    }

    public DummyExtensionSettings DummyExtensionSettings
    {
        get => (DummyExtensionSettings)GetValue(DummyExtensionSettingsProperty);
        set => SetValue(DummyExtensionSettingsProperty, value);
    }
}
