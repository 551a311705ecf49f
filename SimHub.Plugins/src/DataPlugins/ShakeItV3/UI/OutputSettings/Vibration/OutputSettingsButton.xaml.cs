/*
 * Opens the vibration tuning dialog for this button's settings and waits until it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Vibration
{
    /// <summary>
    /// Logique d'interaction pour OutputSettingsButton.xaml
    /// </summary>
    public partial class OutputSettingsButton : UserControl
    {
        public OutputSettingsButton()
        {
            InitializeComponent();
        }

        private async void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets this control's DataContext, so any edits made in it act on the same
            // settings object.
            VibrationTuningSettings dialog = new VibrationTuningSettings()
            {
                DataContext = this.DataContext
            };
            await dialog.ShowDialogWindowAsync(this);

        }
    }
}
