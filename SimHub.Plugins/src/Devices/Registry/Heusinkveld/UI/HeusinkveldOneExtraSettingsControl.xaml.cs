/*
 * Code-behind for the Heusinkveld One extra settings panel, which exposes the settings object and
 * puts a confirmation step in front of enabling high brightness.
 */
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.Registry.Heusinkveld.UI;
/// <summary>
/// Interaction logic for HeusinkveldOneExtraSettingsControl.xaml
/// </summary>
public partial class HeusinkveldOneExtraSettingsControl : UserControl
{
    public HeusinkveldOneExtraSettingsControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The default is null until the LED module settings assign DeviceSettings.
    /// </summary>
    public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(nameof(Settings), typeof(HeusinkveldOneExtraSettings), typeof(HeusinkveldOneExtraSettingsControl), new PropertyMetadata(null));
    public HeusinkveldOneExtraSettings Settings
    {
        get => (HeusinkveldOneExtraSettings)GetValue(SettingsProperty);
        set => SetValue(SettingsProperty, value);
    }

    private void SHToggleCheckbox_Toggling(object sender, CheckboxTogglingEventArgs e)
    {
        SHToggleCheckbox cb = sender as SHToggleCheckbox;
        // Only switching on is intercepted, and switching off goes through as normal.
        if (e.NewValue)
        {
            e.Cancel = true; // Cancel the default toggle action

            // The async lambda awaits the warning dialog, and the box is checked only when the
            // user picks OK, so Cancel leaves it off.
            Dispatcher.Invoke(async () =>
            {
                if ((await SHMessageBox.Show("Using high brightness will have a significant battery life impact.\r\n\r\nNot necessarily resulting in much brighter LEDs.", "High brightness mode", MessageBoxButton.OKCancel, MessageBoxImage.Warning)) == System.Windows.Forms.DialogResult.OK)
                {
                    cb.IsChecked = true;
                }
            });

        }
    }
}
