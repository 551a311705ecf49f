/*
 * Code-behind for the plugin's settings panel; every handler that reads DataContext casts it to
 * SimuLightSettings. The handlers clear the focused area, flag the capture engine for recreation,
 * or open editors and profile managers for two effect drivers: the one under BluetoothSettings and
 * the one under OutputSettings.
 */
using SimHub.Plugins.SimuLight.Models;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for SimuLightSettingsControl.xaml
    /// </summary>
    public partial class SimuLightSettingsControl : UserControl
    {
        public SimuLightSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the layout editor full screen on the same DataContext, so edits made there change
        /// these settings directly. The handler is async void because it is an event handler that
        /// awaits the dialog.
        /// </summary>
        private async void editLayout_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new AdaLightLayoutEditor()
            {
                DataContext = this.DataContext
            };

            await dlg.ShowDialogWindowAsync(this, Plugins.UI.DialogOptions.FullScreen);
        }

        /// <summary>
        /// Losing focus and the reset button clear FocusedArea in the same way.
        /// </summary>
        private void ScreenPreview_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SimuLightSettings).BluetoothSettings.FocusedArea = null;
        }

        private void resetFocused_click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SimuLightSettings).BluetoothSettings.FocusedArea = null;
        }

        /// <summary>
        /// Only sets RecreateCaptureEngine; this handler rebuilds no engine itself.
        /// </summary>
        private void MonitorChoiceControl_MonitorChanged(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SimuLightSettings).RecreateCaptureEngine = true;
        }



        #region Lightstudio

        private void EditProfile_Click(object sender, RoutedEventArgs e)
        {
            var vm = (this.DataContext as SimuLightSettings).BluetoothSettings.EffectsDriver;
            vm.ShowEditorWindow(this, "Light effects");
        }

        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            // The profiles manager wraps the driver's own Settings object, so loading a profile
            // changes the live settings of the Bluetooth effects driver.
            var vm = new ProfilesCommon.ProfilesManager<DataPlugins.RGBDriver.Settings.Profile, DataPlugins.RGBDriver.Settings.LedsSettings>((this.DataContext as SimuLightSettings).BluetoothSettings.EffectsDriver.Settings);
            vm.ShowDialogWindow(this);
        }

        private void ImportProfile_Click(object sender, RoutedEventArgs e)
        {
            var vm = new ProfilesCommon.ProfilesManager<DataPlugins.RGBDriver.Settings.Profile, DataPlugins.RGBDriver.Settings.LedsSettings>((this.DataContext as SimuLightSettings).BluetoothSettings.EffectsDriver.Settings);
            // Calls the manager's import handler directly with null arguments instead of showing
            // its window.
            vm.importProfile_Click(null, null);
        }

        #endregion

        #region AdaLight

        private void EditAdaProfile_Click(object sender, RoutedEventArgs e)
        {
            // Works the same way as EditProfile_Click, but on the effects driver under
            // OutputSettings.
            var vm = (this.DataContext as SimuLightSettings).OutputSettings.EffectsDriver;
            vm.ShowEditorWindow(this, "Adalight effects");
        }

        private void ImportAdaProfile_Click(object sender, RoutedEventArgs e)
        {
            var vm = new ProfilesCommon.ProfilesManager<DataPlugins.RGBDriver.Settings.Profile, DataPlugins.RGBDriver.Settings.LedsSettings>((this.DataContext as SimuLightSettings).OutputSettings.EffectsDriver.Settings);
            vm.importProfile_Click(null, null);
        }

        private void LoadAdaProfile_Click(object sender, RoutedEventArgs e)
        {
            var vm = new ProfilesCommon.ProfilesManager<DataPlugins.RGBDriver.Settings.Profile, DataPlugins.RGBDriver.Settings.LedsSettings>((this.DataContext as SimuLightSettings).OutputSettings.EffectsDriver.Settings);
            vm.ShowDialogWindow(this);
        }


        #endregion
    }
}
