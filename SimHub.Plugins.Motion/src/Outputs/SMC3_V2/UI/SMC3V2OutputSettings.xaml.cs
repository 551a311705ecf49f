/*
 * Code-behind for a WPF settings panel bound to an SMC3 output through the Output dependency
 * property. Its handlers ask for confirmation before restoring manufacturer defaults or enabling
 * serial logging. They also open the logging window when the output's settings support logging.
 */
using SimHub.Plugins.Motion.Contracts;
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf.Controls.PanAndZoom;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using SimHub.Plugins.Styles;
using SimHub.Plugins;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2.UI
{
    /// <summary>
    /// Logique d'interaction pour SMC3V2OutputSettings.xaml
    /// </summary>
    public partial class SMC3V2OutputSettings : UserControl
    {
        // ============================== Properties ================================
        public SMC3V2OutputSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property with no default so XAML can bind it; the handlers
        /// below expect it to be set before they run.
        /// </summary>
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(ISMC3OutputV2), typeof(SMC3V2OutputSettings),
                new PropertyMetadata(null));

        public ISMC3OutputV2 Output
        {
            get => (ISMC3OutputV2)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }

        private async void Restoremanufacturerdefaults_Click(object sender, RoutedEventArgs e)
        {
            var result = await SHMessageBox.Show(
                "Are you sure you want to reset those settings ?",
                "Confirm reset",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question);
            // Only an explicit OK resets the settings; any other dialog result leaves them
            // unchanged.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Output.SMC3Settings.RestoreManufacturerDefaults();
            }
        }

        private void logwindow_click(object sender, RoutedEventArgs e)
        {
            // The logging window exists only for settings types that implement
            // ILoggableOutputSettings; otherwise the click does nothing.
            if ((Output).SettingsBase is ILoggableOutputSettings loggable)
            {
                loggable.ShowLoggingWindow();
            }
        }

        private async void SHToggleCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if ((Output).SettingsBase is ILoggableOutputSettings)
            {
                var cb = sender as CheckBox;
                // Only checking the box needs confirmation; unchecking passes through untouched.
                if (cb != null && cb.IsChecked == true)
                {
                    // InvokeAsync queues the dialog to run after this handler returns. The box is
                    // therefore cleared below first and checked again only once the user confirms.
                    _ = Dispatcher.InvokeAsync(async () =>
                    {
                        var choice = await SHMessageBox.Show("Do you really want to enable serial logging ?\r\n\r\nLogging can generate heavy files, and eventually slow down execution.\r\n\r\nIt's only recommended for troubleshooting.",
                                            "Enable logging",
                                            MessageBoxButton.OKCancel,
                                            MessageBoxImage.Warning);

                        // Any result other than OK leaves logging off.
                        if (choice != System.Windows.Forms.DialogResult.OK)
                        {
                            cb.IsChecked = false;
                        }
                        else
                        {
                            // Setting IsChecked from code does not raise Click, so this confirmed
                            // check does not reopen the dialog.
                            cb.IsChecked = true;
                        }
                    });

                    // On annule l'activation provisoire en attendant la confirmation
                    cb.IsChecked = false;
                    // Marking the event handled stops other Click handlers up the tree from acting
                    // on the provisional check.
                    e.Handled = true;
                }
            }
        }
    }
}
