/*
 * Settings panel of the UDP output. It holds the output in a dependency property, opens the
 * protocol dialog for the same output, asks for confirmation before logging is turned on, and
 * opens the logging window on request.
 */
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Styles;
using SimHub.Plugins.Motion.Outputs.GenericUDPV2.UI;
using SimHub.Plugins.Motion.UI;
using System.IO.Ports;
using System.Numerics;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2;

namespace SimHub.Plugins.Motion.Outputs.GenericUDPV2.UI
{
    public partial class GenericUDPOutputSettingsV2 : UserControl
    {
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(GenericUDPOutputV2), typeof(GenericUDPOutputSettingsV2), new PropertyMetadata(null));

        public GenericUDPOutputSettingsV2()
        {
            InitializeComponent();
        }

        #region Properties

        public GenericUDPOutputV2 Output
        {
            get => (GenericUDPOutputV2)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }

        #endregion

        private async void EditProtocol_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the same output object, so its edits reach the settings this
            // output uses.
            var message = new GenericUDPOutputSettingsProtocol { Output = this.Output };

            await message.ShowDialogWindowAsync(this);
        }


        /// <summary>
        /// Only checking is intercepted: the box is unchecked and the click marked handled right
        /// away. The dispatcher callback checks the box again only if the user confirms with OK.
        /// Unchecking passes through untouched.
        /// </summary>
        private async void SHToggleCheckbox_Click(object sender, RoutedEventArgs e)
        {
            if (this.Output.Settings != null)
            {
                if (sender is CheckBox cb)
                {
                    if (cb.IsChecked == true)
                    {
                        this.Dispatcher.InvokeAsync(async () =>
                        {
                            if (await SHMessageBox.Show($"Do you really want to enable serial logging ?{System.Environment.NewLine}{System.Environment.NewLine}Logging can generate heavy files, and eventually slow down execution.{System.Environment.NewLine}{System.Environment.NewLine}It's only recommended for troubleshooting.", "Enable logging", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != System.Windows.Forms.DialogResult.OK)
                            {
                                cb.IsChecked = false;
                            }
                            else
                            {
                                cb.IsChecked = true;
                            }
                        });
                        // Runs before the queued prompt appears, so the box stays off while the
                        // question is open.
                        cb.IsChecked = false;
                        e.Handled = true;
                    }
                }
            }
        }

        private void logwindow_click(object sender, RoutedEventArgs e)
        {
            // The window opens only when the settings implement ILoggableOutputSettings, which
            // GenericUDPOutputSettingsV2 does.
            var logs = this.Output.Settings as ILoggableOutputSettings;
            if (logs is not null)
                logs.ShowLoggingWindow();
        }
    }
}
