/*
 * Window that edits a device descriptor and manages its life cycle: saving, exporting, opening its
 * folder, instantiating a device and guarding against closing with unsaved changes. Save writes
 * the descriptor first, then on the dispatcher refreshes the devices plugin's descriptors and
 * reloads the configured devices built from the same directory. Both export paths must pass an
 * authorization check before they save and export, and both Ctrl+S and the close prompt reuse the
 * same save path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using static SimHub.Plugins.Configuration;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens;
// using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Template;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using DescriptorManager = DeviceDefinitions.Helpers;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Logique d'interaction pour DescriptorBuilderWindow.xaml
    /// </summary>
    public partial class DescriptorBuilderWindow : SHMetroWindow
    {
        public static readonly DependencyProperty DescriptorContentProperty = DependencyProperty.Register("DescriptorContent", typeof(DescriptorContent), typeof(DescriptorBuilderWindow));

        public DescriptorBuilderWindow()
        {
            this.InitializeComponent();
            this.Unloaded += this.DescriptorBuilderWindow_Unloaded;
            this.Closing += DescriptorBuilderWindow_Closing;
        }

        private void DescriptorBuilderWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // With no descriptor, or with an embedded project, there is nothing to prompt
                // about, so the window closes without asking.
                if (DescriptorContent == null)
                    return;

                if (DescriptorContent.IsEmbeddedProject)
                    return;

                if (DescriptorManager.IsDescriptorChanged(DescriptorContent))
                {
                    var result = MessageBox.Show(
                    "The device definition has unsaved changes.\n\nDo you want to save them before closing?",
                    "Unsaved Changes",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question);

                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            // Closing continues right after the save is written; the device reload
                            // part of Save runs later on the dispatcher.
                            Save();
                            break;

                        case MessageBoxResult.No:
                            var confirmResult = MessageBox.Show(
                                    "Discard all unsaved changes?",
                                    "Confirm Discard",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Warning);

                            // Discarding needs a second Yes; answering No to the confirmation
                            // keeps the window open.
                            if (confirmResult != MessageBoxResult.Yes)
                                e.Cancel = true;
                            break;

                        case MessageBoxResult.Cancel:
                            e.Cancel = true;
                            break;
                    }

                }
            }
            catch (Exception err)
            {
                // A failure while checking or saving is logged and shown, and the window stays
                // open so unsaved work is not lost silently.
                Logging.Current.Error($"Error during DescriptorBuilderWindow_Closing: {err}");
                MessageBox.Show("Error while checking unsaved changes:\n" + err.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Modifiers must be exactly Control, so Ctrl+Shift+S and similar combinations are not
            // taken. The event is marked handled so the key press goes no further.
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.Save_Click(this, null);
                e.Handled = true;
            }
        }



        private void DescriptorBuilderWindow_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Save()
        {
            DescriptorManager.SaveDescriptor(DescriptorContent);
            // The reload work is queued rather than awaited, so Save returns once SaveDescriptor
            // does, and callers such as the export handlers continue before any device is
            // reloaded.
            Dispatcher.InvokeAsync(async () =>
            {

                var devicePlugin = PluginManager.Instance?.GetPlugin<DevicesPlugin>();
                devicePlugin.RefreshDescriptors();
                var reloadCount = 0;
                // ToList copies the matching instances, so the loop walks a fixed list while
                // RequestReload produces replacement instances.
                var instances = devicePlugin.DevicesPluginSettings.Devices.Where(i=> i.DeviceDescriptor is IDescriptorBasedDevice).ToList();

                foreach (var i in instances)
                {

                    // Only instances whose descriptor reports the same source directory as the
                    // edited content are reloaded, and each new instance gets
                    // AfterDefinitionChange. Example: three descriptor-based devices, two of them
                    // from this directory, give reloadCount 2, and the toast reports 2.
                    if((i.DeviceDescriptor as IDescriptorBasedDevice).IsSameSource(this.DescriptorContent.Directory))
                    {
                        var newDeviceIntance = await devicePlugin.RequestReload(i);
                        (newDeviceIntance.DeviceDescriptor as IDescriptorBasedDevice)?.AfterDefinitionChange(newDeviceIntance);
                        reloadCount++;
                    }
                }
                if(reloadCount > 0)
                {
                    ToastManager.ShowInformation($"{reloadCount} devices instances reloaded");

                }
            });
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private async void Export_Click(object sender, RoutedEventArgs e)
        {
            if (!await ExportAuthorizationDialog.ConfirmAsync(this, DescriptorContent.HasDefaultSettings))
                return;

            Save();
            // Exports the saved content with the pack flag false, while ExportPack_Click passes
            // true.
            DescriptorManager.ExportDescriptor(this.DescriptorContent, false);
        }

        private void Explorer_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a directory path opens that directory in the shell's file
            // browser.
            Process.Start(DescriptorContent.Directory);
        }

        private async void ExportPack_Click(object sender, RoutedEventArgs e)
        {
            if (!await ExportAuthorizationDialog.ConfirmAsync(this, DescriptorContent.HasDefaultSettings))
                return;

            Save();
            DescriptorManager.ExportDescriptor(this.DescriptorContent, true);
        }

        private async void Intantiate_Click(object sender, RoutedEventArgs e)
        {

            await DescriptorContent.InstantiateDevice(this);
        }

        public DescriptorContent DescriptorContent
        {
            get { return (DescriptorContent)GetValue(DescriptorContentProperty); }
            set { SetValue(DescriptorContentProperty, value); }
        }
    }
}
