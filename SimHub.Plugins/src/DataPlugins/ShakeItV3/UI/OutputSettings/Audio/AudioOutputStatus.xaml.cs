/*
 * Code-behind for a control showing an audio channel's output status, which opens three related
 * windows: an AudioHLPassSettings dialog sharing this control's data context, the ASIO driver's
 * own control panel, and a floating channel preview monitor. The ASIO path resolves a GUID from
 * the output id, loads and initializes that driver against the owning window's handle, shows its
 * panel, then releases the COM driver whether or not opening succeeded.
 */
using NAudio.Wave.Asio;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using log4net;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Audio
{
    /// <summary>
    /// Logique d'interaction pour AudioOutputStatus.xaml
    /// </summary>
    public partial class AudioOutputStatus : UserControl
    {
        public AudioOutputStatus()
        {
            InitializeComponent();
        }

        private async void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            var window = new AudioHLPassSettings
            {
                DataContext = this.DataContext
            };
            await window.ShowDialogWindowAsync(this);
        }

        private async void AsioSettings_Click(object sender, RoutedEventArgs e)
        {
            // Only ids like "ASIO:" followed by a parsable GUID go on; a null id, another prefix
            // or a DataContext that is not AudioChannelSettings returns silently.
            if ((DataContext as AudioChannelSettings)?.OutputId is not string outputId ||
                !outputId.StartsWith("ASIO:", StringComparison.OrdinalIgnoreCase) ||
                !Guid.TryParse(outputId.Substring("ASIO:".Length), out var guid))
            {
                return;
            }

            AsioDriver driver = null;
            try
            {
                driver = AsioDriver.GetAsioDriverByGuid(guid);
                var owner = Window.GetWindow(this) ?? Application.Current?.MainWindow;
                // With no owner window found, IntPtr.Zero is passed to Init.
                var handle = owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle;
                // A refused Init becomes an exception so it reaches the same logging and message
                // box as other failures.
                if (!driver.Init(handle))
                {
                    throw new InvalidOperationException("The ASIO driver refused initialization: " + driver.GetErrorMessage());
                }
                driver.ControlPanel();
            }
            catch (Exception exception)
            {
                Logging.Current.Error("Could not open ASIO settings: " + exception);
                await SHMessageBox.Show("The ASIO driver settings could not be opened. The driver may already be in exclusive use or may not match the SimHub architecture.",
                    "ASIO settings", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs even when Init or ControlPanel failed; driver stays null if lookup threw,
                // and a release error is only logged so nothing escapes the async void handler.
                try { driver?.ReleaseComAsioDriver(); }
                catch (Exception exception) { Logging.Current.Error("Could not release ASIO settings driver: " + exception); }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var view = new AudioChannelsPreviewWindow()
            {
                DataContext = (sender as FrameworkElement).DataContext
            };
            var window = new SHMetroWindow()
            {
                Content = view,
                Title = "Monitor"
            };
            // Shown modeless, so the handler returns at once; the size is assigned after Show.
            window.Show();
            window.Width = 100;
            window.Height = 150;
        }
    }
}
