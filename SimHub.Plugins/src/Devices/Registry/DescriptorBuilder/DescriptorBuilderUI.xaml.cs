/*
 * Code-behind for the descriptor editor control. It holds the edited DescriptorContent as a
 * dependency property, and its click handlers open sub-editors on parts of that content, toggle a
 * role popup, renew the definition ID and trigger hardware rescans. Most handlers read
 * DescriptorContent directly, so it must be set before those buttons are used.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.Screens;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Logique d'interaction pour DescriptorBuilderUI.xaml
    /// </summary>
    public partial class DescriptorBuilderUI : UserControl
    {
        public static readonly DependencyProperty DescriptorContentProperty = DependencyProperty.Register("DescriptorContent", typeof(DescriptorContent), typeof(DescriptorBuilderUI));

        public DescriptorBuilderUI()
        {
            InitializeComponent();
        }

        public DescriptorContent DescriptorContent
        {
            get { return (DescriptorContent)this.GetValue(DescriptorContentProperty); }
            set { this.SetValue(DescriptorContentProperty, value); }
        }

        private void Ediutbuttons_click(object sender, RoutedEventArgs e)
        {
            var win = new SHMetroWindow();
            // The dialog is modal: ShowDialog returns only once the window is closed.
            win.Content = new ButtonsEditorDialog() { ButtonsSection = DescriptorContent.LedsFeature.LogicalButtonsSection };
            win.Title = "Edit Buttons";
            win.ShowDialog();
        }

        private void RoleButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = (FrameworkElement)sender;
            // The popup comes from the clicked element's own resources under the key RolePopup,
            // and without that resource the click does nothing. Each click flips IsOpen, so a
            // second click closes a popup the first one opened.
            if (btn.Resources["RolePopup"] is Popup popup)
            {
                popup.PlacementTarget = btn;
                popup.IsOpen = !popup.IsOpen;
            }
        }

        private async void EditPhysicalMapping_Click(object sender, RoutedEventArgs e)
        {
            // Mapping needs a known LED count: with zero the user is warned and the editor is not
            // opened.
            if (DescriptorContent.LedsFeature.PhysicalLedsMappings.PhysicalLedCount == 0)
            {
                await SHMessageBox.Show("Please define the physical LED count.", "Prerequisite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Runs before the editor is built so that it starts from refreshed descriptions.
            DescriptorContent.LedsFeature.PhysicalLedsMappings.UpdateDescriptions();

            // The editor opens at 1800 by 1000, resizable and with its height limited
            // automatically; awaiting it keeps this handler pending until the dialog closes.
            await new PhysicalMappingEditor() { LedsFeature = DescriptorContent.LedsFeature }.ShowDialogWindowAsync(this, new SHDialogContentBase.WindowOptions() { DialogOptions = DialogOptions.AutoLimitHeight | DialogOptions.Resizable, WindowStartWidth = 1800, WindowStartHeight = 1000 });
        }

        private async void RenewID_Click(object sender, RoutedEventArgs e)
        {
            var result = await SHMessageBox.Show("Are you sure you want to renew the definition unique ID?\r\n\r\nThis will require reconfiguring any device using this definition.", "Confirm Renew ID", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);


            // Only an explicit Yes replaces the ID with a fresh Guid; answering No leaves it
            // unchanged.
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                this.DescriptorContent.DescriptorUniqueId = Guid.NewGuid();
            }
        }

        private void RescanHID_Click(object sender, RoutedEventArgs e)
        {
            DescriptorContent.HardwareInterface.HardwareInterface.Rescan();
        }

        private void RescanValravo_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext may be a Valravo screen or a Valravo hardware interface.
            // Anything else, including a null sender, is ignored.
            var btn = sender as FrameworkElement;
            if (btn?.DataContext is ValravoScreen screen)
                screen.Rescan();
            else if (btn?.DataContext is ValravoHardwareInterface intf)
                intf.Rescan();
        }

        private void SHLinkButtonInline_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://127.0.0.1:8888/DashTemplates/ListRemoteRender");
        }
    }
}
