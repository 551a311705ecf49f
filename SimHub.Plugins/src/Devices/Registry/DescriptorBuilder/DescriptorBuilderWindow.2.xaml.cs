/*
 * Window hosting the definition editor; it owns the save path and guards closing against losing
 * edits. Save writes the definition through DescriptorManager, then on the dispatcher refreshes
 * the device plugin's descriptors and reloads each configured device built from the same
 * directory. Closing asks about unsaved changes unless there is no definition or it is embedded,
 * and a failure while checking keeps the window open. Ctrl+S, the save button and both export
 * buttons all go through Save, so exports contain the current edits.
 */
using ACToolsUtilities.Extension;
using DocumentationModule;
using Newtonsoft.Json;
using SimHub.Plugins.Extensions;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.BackupCenter;
using SimHub.Plugins.OutputPlugins.InkProcessor;
using SimHub.Plugins.Shapes.Shapes.Driver.Content;
using SimHub.Plugins.UI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Logique d'interaction pour DescriptorBuilderWindow.xaml
    /// </summary>
    public partial class DescriptorBuilderWindow : SHMetroWindow
    {
        public static readonly DependencyProperty DescriptorContentProperty
            = DependencyProperty.Register(nameof(DescriptorContent), typeof(DescriptorContent), typeof(DescriptorBuilderWindow), new PropertyMetadata(default(DescriptorContent)));

        public DescriptorBuilderWindow()
        {
            InitializeComponent();
            // The Unloaded handler is empty, so this subscription has no effect.
            Unloaded += DescriptorBuilderWindow_Unloaded;
            // Closing is hooked here so that every way of closing the window passes through the
            // unsaved-changes check.
            Closing += DescriptorBuilderWindow_Closing;
        }

        private void DescriptorBuilderWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (DescriptorContent == null)
                {
                    return;
                }

                // Embedded definitions are not saved as standalone files.
                if (DescriptorContent.IsEmbeddedProject)
                {
                    return;
                }

                // Only a definition that DescriptorManager reports as changed triggers a prompt;
                // an unchanged one closes silently.
                if (DescriptorManager.IsDescriptorChanged(DescriptorContent))
                {
                    var result = MessageBox.Show(
                        "The device definition has unsaved changes.\n\nDo you want to save them before closing?",
                        "Unsaved Changes",
                        MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Question);

                    // Yes saves and lets the window close. No asks a second time and closes only
                    // when discarding is confirmed. Cancel keeps the window open.
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            // Save returns once the file is written; the device reloads it queues
                            // run afterwards on the dispatcher.
                            Save();
                            break;

                        case MessageBoxResult.No:
                            if (MessageBox.Show("Discard all unsaved changes?", "Confirm Discard",
                                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                break; // allow close, changes are discarded
                            }
                            e.Cancel = true; // keep window open if they didn't confirm
                            break;

                        case MessageBoxResult.Cancel:
                            e.Cancel = true; // stop closing
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while checking cancels the close, so the user sees the error and
                // the window stays open instead of closing with edits unchecked.
                SimHub.Logging.Current.Error($"Error during {nameof(DescriptorBuilderWindow_Closing)}: {ex}");

                MessageBox.Show(
                    $"Error while checking unsaved changes:\n{ex.Message}",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                e.Cancel = true;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Matches only Control alone as the modifier, so Ctrl+Shift+S is not caught. Because
            // this runs in the preview phase, the shortcut works whichever child has focus, and
            // setting Handled stops the key from reaching that child.
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Passes null event args, which Save_Click does not read.
                Save_Click(this, null);
                e.Handled = true;
            }

        }

        private void DescriptorBuilderWindow_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Writes the definition synchronously, then queues the device updates. Descriptors are
        /// refreshed so the plugin sees the new file. Then every configured device whose
        /// descriptor-based definition has the same source directory is reloaded in turn and told
        /// that its definition changed. Example: with four configured devices, two of them from
        /// this directory, two reloads run and the toast reports 2.
        /// </summary>
        private void Save()
        {
            DescriptorManager.SaveDescriptor(DescriptorContent);

            Dispatcher.InvokeAsync(async () =>
            {
                var devicePlugin = PluginManager.Instance?.GetPlugin<DevicesPlugin>();
                devicePlugin.RefreshDescriptors();

                int reloadCount = 0;
                // ToList materializes the matching devices before the awaited reloads, so the loop
                // works on a snapshot of the devices collection.
                var affectedDevices = devicePlugin.DevicesPluginSettings.Devices
                    .Where(i => i.DeviceDescriptor is DescriptorBasedDevice)
                    .ToList();
                foreach (var deviceDescriptor in affectedDevices)
                {
                    if ((deviceDescriptor.DeviceDescriptor as DescriptorBasedDevice).IsSameSource(DescriptorContent.Directory))
                    {
                        var reloadResult = await devicePlugin.RequestReload(deviceDescriptor);
                        (reloadResult.DeviceDescriptor as DescriptorBasedDevice)?.AfterDefinitionChange(reloadResult);
                        reloadCount++;
                    }
                }
                // No toast is shown when nothing was reloaded.
                if (reloadCount > 0)
                {
                    Configuration.ToastManager.ShowInformation($"{reloadCount} devices instances reloaded");
                }

            });
        }

        public DescriptorContent DescriptorContent
        {
            get => (DescriptorContent)GetValue(DescriptorContentProperty);
            set => SetValue(DescriptorContentProperty, value);
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Saves first so the export reads the file just written. The second argument is false here
        /// and true for the pack export.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Save();
            DescriptorManager.ExportDescriptor(DescriptorContent, false);
        }

        private void Explorer_Click(object sender, RoutedEventArgs e)
        {
            // Passing a directory path to Process.Start opens it in the shell's file browser.
            System.Diagnostics.Process.Start(DescriptorContent.Directory);
        }

        private void ExportPack_Click(object sender, RoutedEventArgs e)
        {
            Save();
            DescriptorManager.ExportDescriptor(DescriptorContent, true);
        }

        /// <summary>
        /// Delegates to DescriptorContent, which looks up the saved definition and opens the
        /// add-device dialog with this window as the source element.
        /// </summary>
        private async void Intantiate_Click(object sender, RoutedEventArgs e)
        {
            await DescriptorContent.InstantiateDevice(this);
        }
    }
}
