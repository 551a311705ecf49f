/*
 * Settings panel for the control remapper: it turns button clicks into calls on the shared
 * ControlMapperPluginSettings and hosts the dialogs that edit it. Handlers in per-controller rows
 * find their ControllerSourceMapping through the clicked element's DataContext, while output and
 * global actions work on Settings directly. Mappings are saved to and loaded from JSON files;
 * imports refill the existing collections rather than replacing the mapping objects. Only the
 * two-argument constructor sets Settings and Worker and hooks Loaded and Unloaded, so the
 * parameterless one suits designer use only.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers;
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistant;
using SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistantOverlay;
using SimHub.Plugins.OutputPlugins.Dash;
using SimHub.Plugins.OutputPlugins.EditorControls;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;
using TaltaZa.Extensions;
using WelraLix;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    /// <summary>
    /// Interaction logic for RemapperSettingsUI.xaml
    /// </summary>
    public partial class RemapperSettingsUI : UserControl
    {
        MapperAssistantOverlayWindow compactViewWindow;
        public RemapperSettingsUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent before the properties are set; Loaded and
        /// Unloaded keep the worker subscription tied to the time the control is in the visual
        /// tree.
        /// </summary>
        public RemapperSettingsUI(ControlMapperPluginSettings settings, RemapperWorker worker) : this()
        {
            Settings = settings;
            Worker = worker;
            this.Loaded += RemapperSettingsUI_Loaded;
            this.Unloaded += RemapperSettingsUI_Unloaded;
        }

        private void RemapperSettingsUI_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here stops the long-lived worker from keeping a reference to this control
            // after it leaves the tree.
            Worker.OnUpdateUI -= Worker_OnUpdateUI;
        }

        private void Worker_OnUpdateUI(object sender, EventArgs e)
        {
        }

        private void RemapperSettingsUI_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, for example when a tab is shown again, so
            // removing before adding keeps exactly one subscription.
            Worker.OnUpdateUI -= Worker_OnUpdateUI;
            Worker.OnUpdateUI += Worker_OnUpdateUI;
        }

        public ControlMapperPluginSettings Settings { get; }
        public RemapperWorker Worker { get; }

        private void addController_Click(object sender, RoutedEventArgs e)
        {
            // The picker only offers controllers that have no mapping yet, so the same device
            // cannot be added twice from here.
            ControllerPickerUI dialog = new ControllerPickerUI
            {
                AvailableControllers = Settings.UnmappedControllers
            };

            // The callback runs when the dialog closes; a controller is added only on OK with a
            // selection, and Cancel or an empty choice changes nothing.
            dialog.ShowDialogWindow(this, () =>
            {
                if (dialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    if (dialog.SelectedDescription != null)
                    {
                        Settings.AddController(dialog.SelectedDescription);
                    }
                }
            });
        }

        private void deleteController_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove this controller ?", "Confirm", MessageBoxButton.YesNo) is MessageBoxResult.Yes)
            {
                // The row's DataContext identifies which controller mapping to remove; answering
                // No leaves the settings untouched.
                Settings.RemoveController((sender as FrameworkElement).DataContext as ControllerSourceMapping);
            }
        }

        private async void editRoleMapping_Click(object sender, RoutedEventArgs e)
        {
            var mapping = (sender as FrameworkElement).GetDataContext<ControllerSourceMapping>();
            MapperAssistantDialog dialog = new MapperAssistantDialog(mapping, Settings);
            // The model is created with the dialog, so it is disposed on each exit path: this
            // early return, and after the dialog closes whether or not it was accepted.
            if (!dialog.Model.ExistingRoles.Any())
            {
                dialog.Model.Dispose();
                MessageBox.Show("Please configure target roles first.","No roles available");
                return;
            }

            var result = await dialog.ShowDialogWindowAsync(this, new SHDialogContentBase.WindowOptions()
            {
                WindowStartHeight = 900,
                WindowMinWidth = 1000,
                WindowStartWidth = 1600,
                DialogOptions = DialogOptions.AutoLimitHeight | DialogOptions.Resizable
            });

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Edits made in the assistant reach the settings only through ApplyMapping on OK;
                // any other result discards them when the model is disposed.
                dialog.Model.ApplyMapping();
            }
            dialog.Model.Dispose();
        }

        private async void editTargetRoleMapping_Click(object sender, RoutedEventArgs e)
        {
            // Editing of target roles is handled by Settings, with this control passed as the
            // dialog owner.
            await Settings.EditTargetRoles(this);
        }

        private void flashFirmware_Click(object sender, RoutedEventArgs e)
        {
            FirmwareUploader dialog = new FirmwareUploader();
            // Serial dash devices are paused while the uploader is open and restored in the close
            // callback; the null-conditional calls skip both steps when that plugin is not loaded.
            PluginManager.Instance.GetPlugin<SerialDashPlugin>()?.TemporaryDisableDevices();
            dialog.ShowDialogWindow(this, () =>
            {
                PluginManager.Instance.GetPlugin<SerialDashPlugin>()?.RestoreDisabledDevicesState();
            });
        }

        private void openAssistant_Click(object sender, RoutedEventArgs e)
        {
            // The assistant is opened for the "ControlMapper" key, and its title comes from the
            // localized resource with an English fallback.
            MobileAccessAssistant dialog = new MobileAccessAssistant("ControlMapper")
            {
                CurrentTitle = SLoc.GetValue("ControlRemapper_AssistantTitle", "Remapper mobile access")
            };
            dialog.ShowDialogWindow(this);
        }

        private void installStreamDeckPlugin_Click(object sender, RoutedEventArgs e)
        {
            // The Stream Deck plugin is installed by its fixed package identifier.
            StreamDeckHelper.InstallPlugin("com.wotever.simhubcontrolmapper.sdPlugin");
        }

        private void ExportControllerMapping_Click(object sender, RoutedEventArgs e)
        {
            var mapping = (sender as FrameworkElement).DataContext as ControllerSourceMapping;
            var window = new Microsoft.Win32.SaveFileDialog();
            window.Filter = "controller mapping (*.shcmapping)|*.shcmapping";
            // The suggested file name is built from the controller's full name, with characters
            // not allowed in file names cleaned out, plus the .shcmapping extension.
            window.FileName += TaltaZa.FileOP.CleanFileName(mapping.ControllerDescription.ControllerFullName) + ".shcmapping";

            if (window.ShowDialog() == true)
            {
                try
                {
                    // Only the ControllerMapping part of the row is written, which is the same
                    // type the import below reads back.
                    mapping.ControllerMapping.ToJsonFile(window.FileName);
                }
                catch
                {

                }
            }
        }

        private void ImportControllerMapping_Click(object sender, RoutedEventArgs e)
        {
            var mapping = (sender as FrameworkElement).DataContext as ControllerSourceMapping;
            var window = new Microsoft.Win32.OpenFileDialog();
            window.Filter = "controller mapping (*.shcmapping)|*.shcmapping";


            if (window.ShowDialog() == true)
            {
                try
                {
                    // Deserializing before any Clear means an unreadable file leaves the current
                    // mapping untouched. Each collection is then emptied and refilled in place, so
                    // the existing ControllerMapping instance, and anything bound to it, is kept.
                    var importedMapping = window.FileName.FromJsonFile<ControllerMapping>();

                    mapping.ControllerMapping.Buttons.Clear();
                    mapping.ControllerMapping.Buttons.AddAll(importedMapping.Buttons);

                    mapping.ControllerMapping.Axis.Clear();
                    mapping.ControllerMapping.Axis.AddAll(importedMapping.Axis);

                    mapping.ControllerMapping.POVDirections.Clear();
                    mapping.ControllerMapping.POVDirections.AddAll(importedMapping.POVDirections);


                    mapping.ControllerMapping.AxisToButtons.Clear();
                    mapping.ControllerMapping.AxisToButtons.AddAll(importedMapping.AxisToButtons);


                    mapping.ControllerMapping.AxisCombinations.Clear();
                    mapping.ControllerMapping.AxisCombinations.AddAll(importedMapping.AxisCombinations);

                    mapping.ControllerMapping.AxisCombinations.Clear();
                    mapping.ControllerMapping.AxisCombinations.AddAll(importedMapping.AxisCombinations);
                }
                catch (Exception ex)
                {
                    // Errors from reading the file or refilling the collections are shown to the
                    // user instead of being thrown from the click handler.
                    MessageBox.Show("Controller mapping import failed: " + ex.Message, "Import error");
                }
            }
        }

        private void ImportOutputMapping_Click(object sender, RoutedEventArgs e)
        {
            var window = new Microsoft.Win32.OpenFileDialog();
            window.Filter = "controller output mapping (*.shomapping)|*.shomapping";


            if (window.ShowDialog() == true)
            {
                try
                {
                    var importedMapping = window.FileName.FromJsonFile<OutputMapping>();

                    var index = 0;
                    // Buttons are matched by position, and only TargetRole is copied. For example,
                    // a file with 3 buttons and a local mapping with 2 updates the first two and
                    // ignores the third, while local buttons beyond the file's count keep their
                    // roles.
                    foreach (var button in importedMapping.ControllerMapping.Buttons)
                    {
                        var ourButton = Settings.OutputMapping.ControllerMapping.Buttons.ItemAtIndexOrDefault(index);
                        if (ourButton != null)
                        {
                            ourButton.TargetRole = button.TargetRole;
                        }
                        index++;
                    }

                    index = 0;
                    // Axes follow the same positional rule, but both Centered and TargetRole are
                    // copied onto each matching local axis.
                    foreach (var button in importedMapping.ControllerMapping.Axis)
                    {
                        var ourAxis = Settings.OutputMapping.ControllerMapping.Axis.ItemAtIndexOrDefault(index);
                        if (ourAxis != null)
                        {
                            ourAxis.Centered = button.Centered;
                            ourAxis.TargetRole = button.TargetRole;
                        }
                        index++;
                    }

                    // Unlike buttons and axes, Keys and VirtualButtons are replaced wholesale with
                    // the file's contents.
                    Settings.OutputMapping.ControllerMapping.Keys.Clear();
                    Settings.OutputMapping.ControllerMapping.Keys.AddAll(importedMapping.ControllerMapping.Keys);

                    Settings.OutputMapping.ControllerMapping.VirtualButtons.Clear();
                    Settings.OutputMapping.ControllerMapping.VirtualButtons.AddAll(importedMapping.ControllerMapping.VirtualButtons);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Output mapping import failed: " + ex.Message, "Import error");
                }
            }
        }

        private void ExportOutputMapping_Click(object sender, RoutedEventArgs e)
        {
            var window = new Microsoft.Win32.SaveFileDialog();
            window.Filter = "controller output mapping (*.shomapping)|*.shomapping";
            // The default name for the exported file is outputmapping.shomapping.
            window.FileName += "outputmapping.shomapping";

            if (window.ShowDialog() == true)
            {
                try
                {
                    // The whole OutputMapping is serialized, so the file holds the structure that
                    // ImportOutputMapping_Click reads back.
                    Settings.OutputMapping.ToJsonFile(window.FileName);
                }
                catch
                {

                }
            }
        }

        private async void RenameController_Click(object sender, RoutedEventArgs e)
        {
            var mapping = (sender as FrameworkElement).DataContext as ControllerSourceMapping;
            // The input starts with the current DisplayName and may be cleared; the result is
            // written to CustomName only when the dialog ends with OK.
            SimpleNameInput name = new SimpleNameInput("Controller name")
            {
                AllowEmptyName = true,
                Value = mapping.ControllerDescription.DisplayName
            };

            if (await name.ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                mapping.ControllerDescription.CustomName = name.Value;
            }
        }

        private void openAssistantOverlay_Click(object sender, RoutedEventArgs e)
        {
            // Showing and hiding the overlay is left to Settings, so this button just toggles its
            // state.
            Settings.ToggleOverlay();
        }
    }
}
