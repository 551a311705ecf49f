/*
 * Code-behind for a user control that edits the DescriptorContent held in its dependency property.
 * Most handlers read or change that object, so it must be set before those buttons are used.
 * Button, role and physical LED mapping edits open separate dialogs on parts of the same
 * descriptor. Other handlers regenerate the unique ID, ask the current hardware interface to
 * rescan, or open a local web page.
 */
using SimHub.Plugins.Shapes.Shapes.Common;
using SimHub.Plugins.Shapes.Shapes.Driver.Content;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WindowsInput;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Logique d'interaction pour DescriptorBuilderUI.xaml
    /// </summary>
    public partial class DescriptorBuilderUI : UserControl
    {
        /// <summary>
        /// Registered with a null default, so DescriptorContent stays null until a binding or a
        /// caller supplies one.
        /// </summary>
        public static readonly DependencyProperty DescriptorContentProperty
            = DependencyProperty.Register(nameof(DescriptorContent), typeof(DescriptorContent), typeof(DescriptorBuilderUI), new PropertyMetadata(default(DescriptorContent)));

        public DescriptorBuilderUI()
        {
            InitializeComponent();
        }

        public DescriptorContent DescriptorContent
        {
            get => (DescriptorContent)GetValue(DescriptorContentProperty);
            set => SetValue(DescriptorContentProperty, value);
        }

        /// <summary>
        /// Opens a modal window whose content edits the LED feature's logical buttons section
        /// directly. ShowDialog blocks until that window closes.
        /// </summary>
        private void Ediutbuttons_click(object sender, RoutedEventArgs e)
        {
            Window DialogWindow = new SHMetroWindow();
            DialogWindow.Content = new ButtonsEditorDialog()
            {
                ButtonsSection = DescriptorContent.LedsFeature.LogicalButtonsSection
            };
            DialogWindow.Title = "Edit Buttons";
            DialogWindow.ShowDialog();
        }

        /// <summary>
        /// Toggles a popup kept in the clicked element's own resources under the key RolePopup. The
        /// popup is anchored to that element first, so it opens next to whichever button was
        /// clicked. Elements without such a popup are ignored.
        /// </summary>
        private void RoleButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (FrameworkElement)sender;
            if (button.Resources["RolePopup"] is Popup popup)
            {
                popup.PlacementTarget = button;
                popup.IsOpen = !popup.IsOpen;
            }
        }

        /// <summary>
        /// Refuses to open the mapping editor while the physical LED count is zero, since there is
        /// nothing to map. Otherwise it refreshes the mapping descriptions and opens a resizable
        /// editor that starts at 1800 by 1000, with its height auto-limited.
        /// </summary>
        private async void EditPhysicalMapping_Click(object sender, RoutedEventArgs e)
        {
            if (DescriptorContent.LedsFeature.PhysicalLedsMappings.PhysicalLedCount == 0)
            {
                await SHMessageBox.Show($"Please define the physical LED count.", "Prerequisite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
                
            }

            // Descriptions are rebuilt before the editor is created, so the editor starts from
            // up-to-date descriptions.
            DescriptorContent.LedsFeature.PhysicalLedsMappings.UpdateDescriptions();

            PhysicalMappingEditor physicalMappingEditor = new PhysicalMappingEditor()
            {
                LedsFeature = DescriptorContent.LedsFeature
            };

            await physicalMappingEditor.ShowDialogWindowAsync(this, new SHDialogContentBase.WindowOptions()
            {
                DialogOptions = DialogOptions.AutoLimitHeight | DialogOptions.Resizable,
                WindowStartWidth = 1800,
                WindowStartHeight = 1000,
            });
        }

        /// <summary>
        /// Only a Yes answer replaces the GUID, and the new value raises a DescriptorUniqueId
        /// change. SHMessageBox answers with a Windows Forms DialogResult, which is why the result
        /// is compared against that type.
        /// </summary>
        private async void RenewID_Click(object sender, RoutedEventArgs e)
        {
            if(await SHMessageBox.Show($"Are you sure you want to renew the definition unique ID?\r\n\r\nThis will require reconfiguring any device using this definition.", "Confirm Renew ID", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == System.Windows.Forms.DialogResult.Yes)
            {
                DescriptorContent.DescriptorUniqueId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Delegates to the active hardware interface. The base Rescan does nothing, so only
        /// interfaces that override it react.
        /// </summary>
        private void RescanHID_Click(object sender, RoutedEventArgs e)
        {
            DescriptorContent.HardwareInterface.HardwareInterface.Rescan();
        }

        /// <summary>
        /// Opens a fixed local address through the shell's default handler for it.
        /// </summary>
        private void SHLinkButtonInline_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://127.0.0.1:8888/DashTemplates/ListRemoteRender");
        }
    }
}
