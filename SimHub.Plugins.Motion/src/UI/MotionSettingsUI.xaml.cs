/*
 * Code-behind for the motion plugin's settings panel: each click handler reads the
 * MotionPluginSettings dependency property, reaches its CurrentDevice and CurrentProfile, and
 * either edits them directly or forwards to the device, its views manager or a modal dialog
 * awaited with ShowDialogWindowAsync. Setups are added, cloned, renamed, deleted and activated
 * through the Devices collection, while profile revisions and presets are created through
 * name-input dialogs. Two window fields track the OpenXR shortcuts window of this panel and one
 * log window shared across the process. Sliders get a mouse-wheel handler that steps by
 * SmallChange.
 */
using System;
using System.Linq;
using Simhub.Plugins.Motion.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TaltaZa;
using TaltaZa.Extensions;
using System.Windows.Forms;
using SimHub.Plugins.Motion.MotionCompensation.OpenXR;
using SimHub.Licensing;
using SimHub.Plugins.Styles;
using System.Diagnostics;
using SimHub.Plugins.UI;
using SimHub.Motion;
using SimHub.Plugins.CustomGames.UI;
using SimHub.Plugins.CustomGames;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.EditorControls;
using System.Windows.Controls.Primitives;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using Button = System.Windows.Controls.Button;
using EditorControls = SimHub.Plugins.OutputPlugins.EditorControls;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Logique d'interaction pour MotionSettingsUI.xaml
    /// </summary>
    public partial class MotionSettingsUI : System.Windows.Controls.UserControl
    {
        public MotionSettingsUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a null default; the handlers below dereference it without checks, so the
        /// host must bind or assign it before any button is used.
        /// </summary>
        public static readonly DependencyProperty MotionPluginSettingsProperty = DependencyProperty.Register("MotionPluginSettings", typeof(MotionPluginSettings),
               typeof(MotionSettingsUI), new PropertyMetadata(null));

        public MotionPluginSettings MotionPluginSettings
        {
            get { return (MotionPluginSettings)GetValue(MotionPluginSettingsProperty); }
            set { SetValue(MotionPluginSettingsProperty, value); }
        }

        /// <summary>
        /// Loaded can fire more than once when the slider re-enters the visual tree, so the handler
        /// is removed before being added to keep exactly one subscription.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Slider).PreviewMouseWheel -= Slider_PreviewMouseWheel;
            (sender as System.Windows.Controls.Slider).PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var slider = sender as System.Windows.Controls.Slider;
            // A standard wheel notch reports a Delta of 120, so one notch moves by one
            // SmallChange: with SmallChange 5, a notch up gives +5 and a notch down -5. The result
            // is clamped to 0–100 whatever the slider's own Minimum and Maximum are.
            slider.Value = (slider.Value + (slider.SmallChange * e.Delta / 120.0)).Clamp(0, 100);
        }

        

        /// <summary>
        /// RevisionBrowser
        /// </summary>
        private async void RestoreRevision_Click(object sender, RoutedEventArgs e)
        {
            // Passes the current profile to the revision browser and waits for the dialog to
            // close.
            RevisionListDialog rLD = new RevisionListDialog();
            rLD.Profile = this.MotionPluginSettings.CurrentDevice.CurrentProfile;
            await rLD.ShowDialogWindowAsync(this);
        }

        /// <summary>
        /// SaveRevision
        /// </summary>
        private async void SaveRevision_Click(object sender, RoutedEventArgs e)
        {
            // An empty description is allowed, so a revision can be saved without a title.
            var description = new EditorControls.SimpleNameInput("Profile revision description") { AllowEmptyName = true };
            var result = await description.ShowDialogWindowAsync(this);
            if(result == DialogResult.OK)
            {
                // The snapshot is taken only after the dialog returns OK, so it reflects the
                // profile at confirmation time; cancelling adds nothing.
                var profileRevision = MotionPluginSettings.CurrentDevice.CurrentProfile.ToProfileRevision();
                profileRevision.RevisionTitle = description.Value;
                MotionPluginSettings.CurrentDevice.CurrentProfile.Revisions.Add(profileRevision);
            }
        }

        /// <summary>
        /// UndoToLastRevision
        /// </summary>
        private void UndoToLastRevision_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to restore the last saved revision?\r\nThis will restore all profile settings and gains as you saved them.", "Restore revision", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {

                // Revisions are appended by SaveRevision_Click, so the last entry is the most
                // recently saved one.
                ProfileRevision rvToRestore = MotionPluginSettings.CurrentDevice.CurrentProfile.Revisions.Last();
                MotionPluginSettings.CurrentDevice.CurrentProfile.LoadRevision(rvToRestore, null);
            }
        }

        private async void AddPreset(object sender, RoutedEventArgs e)
        {
            // Prefills the name and rejects an empty one; the new preset starts with only its Name
            // set.
            var dialog = new EditorControls.SimpleNameInput("Preset name") { Value = "Tarmac", AllowEmptyName = false };
            if (await dialog.ShowDialogWindowAsync(this) == DialogResult.OK)
            {
                MotionPluginSettings.CurrentDevice.CurrentProfile.ProfilePresets.Add(new ProfilePreset() { Name = dialog.Value });
            }
        }

        private async void EditPreset_Click(object sender, RoutedEventArgs e)
        {
            // The preset comes from the DataContext of the clicked element, so the button must sit
            // inside a preset item template.
            var preset = (sender as FrameworkElement).GetDataContext<ProfilePreset>();
            var dialog = new EditorControls.SimpleNameInput("Preset name") { Value = preset.Name, AllowEmptyName = false };
            if (await dialog.ShowDialogWindowAsync(this) == DialogResult.OK)
            {
                // The preset is renamed in place, and only when the dialog returns OK.
                preset.Name = dialog.Value;
            }
        }

        private void DeletePreset_Click(object sender, RoutedEventArgs e)
        {
            var preset = (sender as FrameworkElement).GetDataContext<ProfilePreset>();
            // Deletion goes through the profile's DeletePreset rather than a direct list removal.
            if (MessageBox.Show("Are you sure you want to delete this preset?", "Delete preset", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                MotionPluginSettings.CurrentDevice.CurrentProfile.DeletePreset(preset);
        }

        private async void configurePlatform_Click(object sender, RoutedEventArgs e)
        {
            await MotionPluginSettings.CurrentDevice.ConfigurePlatform(this);
        }
        private async void CreateManufacturerProfile_Click(object sender, RoutedEventArgs e)
        {
            await MotionPluginSettings.CurrentDevice.CreateManufacturerProfile(this);
        }
        private void DismissManufacturerProfile_Click(object sender, RoutedEventArgs e)
        {
            MotionPluginSettings.CurrentDevice.DismissManufacturerProfileSuggestion();
        }

        private async void MotionCompensationSettings_Click(object sender, RoutedEventArgs e)
        {
            // Captures the flag before the dialog so the hint and glow run only when this dialog
            // turned compensation from off to on, not on every later visit.
            bool prevValue = MotionPluginSettings.CurrentDevice.EnableMotionCompensation;
            await MotionPluginSettings.CurrentDevice.MotionDeviceViewsManager.OpenMCSettings(this, false);
            if (!prevValue && MotionPluginSettings.CurrentDevice.EnableMotionCompensation)
            {
                await SHMessageBox.Show("A motion compensation shortcut has been added to the toolbar. \r\n\r\nClick it to open the real-time tuning and 3D preview panel.");
                // Highlights the toolbar button named mcmonitorbutton that the message refers to.
                GlowHelper.FindAndGlow<Button>(this, "mcmonitorbutton", Color.FromRgb(60, 248, 255), 2, 6);
            }
        }
        private async void ManageLicences_Click(object sender, RoutedEventArgs e)
        {
            await GlobalLicenseManager.ShowLicenceManager(this);
        }

        private async void EditCustomGames_Click(object sender, RoutedEventArgs e)
        {
            await new CustomGameManagerDialog().ShowDialogWindowAsync(this);
        }

        private async void EditControllerToTelemetry_Click(object sender, RoutedEventArgs e)
        {
            // The current game is cast to CustomSupportedGameManager to reach its EditTelemetry
            // dialog.
            await (MotionPluginSettings.CurrentGame as CustomSupportedGameManager).EditTelemetry(this);
        }



        private void MotionCompensationMonitor_Click(object sender, RoutedEventArgs e)
        {
            MotionPluginSettings.CurrentDevice.MotionDeviceViewsManager.OpenMCViewer();
        }

        /// <summary>
        /// Last OpenXR shortcuts window opened from this panel, or null when none was opened or
        /// shortcuts were missing.
        /// </summary>
        private Window OpenXRDialog = null;
        private async void OpenXRShortCuts_Click(object sender, RoutedEventArgs e)
        {
            // Closes any window left from an earlier click so only the latest one stays open.
            OpenXRDialog?.Close();
            OpenXRDialog = null;
            var shortCutsView = new OpenXRKeyboardShortcutsView()
            {
                OpenXRShortcuts = OpenXRSettingsHelper.GetShortcuts(),
                Margin = new Thickness(10)
            };
            // The window is only created when shortcuts were found; otherwise the field stays null
            // and an error message is shown.
            if (shortCutsView.OpenXRShortcuts.Any())
            {
                var window = new SHMetroWindow() { Content = shortCutsView, Title = "OpenXR Shortcuts", SizeToContent = System.Windows.SizeToContent.WidthAndHeight, Topmost = true };
                // Shown modelessly with Show, so this handler returns without waiting for the
                // window to close.
                window.Show();
                OpenXRDialog = window;
            }
            else
            {
                await SHMessageBox.Show("Could not find OpenXR shortcuts. Please review Open XR MC installation/configuration", "OpenXR configuration", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private async void addPlatform_Click(object sender, RoutedEventArgs e)
        {
            // The device is linked to the settings and initialised before the name prompt; if the
            // prompt is cancelled it is never added to Devices.
            MotionDevice newItem = new MotionDevice() { Name = "Platform setup" };
            newItem.MotionPluginSettings = this.MotionPluginSettings;
            newItem.Init();

            var dn = new EditorControls.SimpleNameInput("Platform setup name") { Value = newItem.Name, AllowEmptyName = false };
            if (await dn.ShowDialogWindowAsync(this) == DialogResult.OK)
            {
                // Surrounding whitespace is trimmed from the entered name.
                newItem.Name = dn.Value.Trim();
                this.MotionPluginSettings.Devices.Add(newItem);
                // When no device is current, or switching is allowed, the new setup is activated
                // and configured, otherwise it is just listed.
                if (this.MotionPluginSettings.CurrentDevice == null || this.MotionPluginSettings.CurrentDevice.CanSwitch)
                {
                    MotionPluginSettings.CurrentDevice = newItem;
                    await MotionPluginSettings.CurrentDevice.ConfigurePlatform(this);
                }
            }
        }

        private async void activateSetup_Click(object sender, RoutedEventArgs e)
        {
            // The active device is disabled, and awaited, before the clicked one becomes current.
            if (MotionPluginSettings.CurrentDevice != null)
                await MotionPluginSettings.CurrentDevice.Disable(this);
            MotionPluginSettings.CurrentDevice = (sender as FrameworkElement).GetDataContext<MotionDevice>();
        }

        private async void deleteSetup_Click(object sender, RoutedEventArgs e)
        {
            // Removal needs OK in the confirmation box; the setup to remove is taken from the
            // clicked element's DataContext.
            if (await SHMessageBox.Show("Are you sure you want to delete this platform setup? This operation can't be reverted.", "Confirm delete", MessageBoxButton.OKCancel, MessageBoxImage.Question) == DialogResult.OK)
                MotionPluginSettings.Devices.Remove((sender as FrameworkElement).GetDataContext<MotionDevice>());
        }

        private async void renameSetup_Click(object sender, RoutedEventArgs e)
        {
            MotionDevice newItem = (sender as FrameworkElement).GetDataContext<MotionDevice>();

            var dn = new EditorControls.SimpleNameInput("Setup name") { Value = newItem.Name, AllowEmptyName = false };
            if (await dn.ShowDialogWindowAsync(this) == DialogResult.OK)
            {
                newItem.Name = dn.Value.Trim();
            }
        }

        private async void cloneSetup_Click(object sender, RoutedEventArgs e)
        {
            MotionDevice newItem = (sender as FrameworkElement).GetDataContext<MotionDevice>();

            var dn = new EditorControls.SimpleNameInput("Setup name") { Value = newItem.Name + " Copy", AllowEmptyName = false };
            if (await dn.ShowDialogWindowAsync(this) == DialogResult.OK)
            {
                // The copy is made only after OK, so cancelling leaves Devices unchanged.
                newItem = newItem.JsonCloneSimple();
                // The copy gets a fresh DeviceId and each aggregated output gets a reset id, so it
                // does not share identifiers with the source setup.
                newItem.DeviceId = Guid.NewGuid();
                newItem.Name = dn.Value;
                foreach(AggregatedOutput ao in newItem.Output.AggregatedOutputs)
                {
                    ao.Output.ResetId();
                }
                MotionPluginSettings.Devices.Add(newItem);
                // The copy becomes current only when the active device allows switching; otherwise
                // it is just listed.
                if (this.MotionPluginSettings.CurrentDevice.CanSwitch)
                {
                    MotionPluginSettings.CurrentDevice = newItem;
                }
            }
        }

        private void Open3DView_Click(object sender, RoutedEventArgs e)
        {
            MotionPluginSettings.CurrentDevice.MotionDeviceViewsManager.Open3DView();
        }

        private void OpenCompactView_click(object sender, RoutedEventArgs e)
        {
            MotionPluginSettings.CurrentDevice.MotionDeviceViewsManager.OpenCompactView();
        }

        private void OpenStatusView_click(object sender, RoutedEventArgs e)
        {
            MotionPluginSettings.CurrentDevice.MotionDeviceViewsManager.OpenStatusView();
        }

        private void OpenGameInputView_click(object sender, RoutedEventArgs e)
        {
            MotionPluginSettings.CurrentDevice.MotionDeviceViewsManager.OpenDataView();
        }

        private void OpenToolsMenu_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            if (button != null && button.ContextMenu != null)
            {
                var contextMenu = button.ContextMenu;
                contextMenu.PlacementTarget = button;
                // Custom placement lets the callback below position the menu relative to the
                // button.
                contextMenu.Placement = PlacementMode.Custom;

                contextMenu.CustomPopupPlacementCallback = (popupSize, targetSize, offset) =>
                {
                    // Right-aligns the menu with the button and puts it just under it: a 40-wide,
                    // 30-high button with a 200-wide menu gives an offset of (-160, 30).
                    var x = targetSize.Width - popupSize.Width;
                    var y = targetSize.Height;
                    var customPlacement = new CustomPopupPlacement(new Point(x, y), PopupPrimaryAxis.Horizontal);
                    return new[] { customPlacement };
                };

                contextMenu.IsOpen = true;
            }

        }

        private async void EditControls_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
            {
                await new ControlsSettingsDialog() { MotionPluginSettings = this.MotionPluginSettings }.ShowDialogWindowAsync(this, new SHDialogContentBase.WindowOptions() { DialogOptions = DialogOptions.None, WindowStartWidth = 1540, WindowStartHeight = 9999 });
            }
            else
            {
                await new ControlsSettingsDialog() { MotionPluginSettings = this.MotionPluginSettings }.ShowDialogWindowAsync(this, new SHDialogContentBase.WindowOptions() { DialogOptions = DialogOptions.None, WindowStartWidth = 1540, WindowStartHeight = 9999 });
            }
        }

        private void masterGainExpand_Click(object sender, RoutedEventArgs e)
        {
            masterGainExpander.IsExpanded = !masterGainExpander.IsExpanded;
        }

        private void DisableFocus_Click(object sender, RoutedEventArgs e)
        {
            MotionPluginSettings.CurrentDevice.CurrentProfile.UnfocusAllEffects();
        }

        private void ApiList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the motion API index served locally on GraphicalDashPlugin.WebPort; the
                // empty catch ignores any failure to launch it.
                Process.Start("http://127.0.0.1:" + GraphicalDashPlugin.WebPort + "/api/Motion/ApiIndex");
            }
            catch
            {
            }
        }
        private void RemoteAccess_Click(object sender, RoutedEventArgs e)
        {
            new EditorControls.MobileAccessAssistant("motion-ui") { CurrentTitle = "Motion remote access" }.ShowDialogWindow(this);
        }

        private void toggleRemoteAccess_click(object sender, RoutedEventArgs e)
        {
            // Toggles remote API access on the settings object.
            MotionPluginSettings.ApiEnabled = !MotionPluginSettings.ApiEnabled;
        }

        private async void OpenXRCorEstimator_Click(object sender, RoutedEventArgs e)
        {
            // The COR Estimator receiver dialog only opens while the current device is enabled;
            // otherwise a message is shown and the handler returns.
            if (!MotionPluginSettings.CurrentDevice.IsEnabled)
            {
                await SHMessageBox.Show("Please enable the motion platfrom before using the COR Estimator receiver", "COR Estimator", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            await new OpenXRCorEstimatorReceiverDialog() { OpenXR = MotionPluginSettings.CurrentDevice.OpenXRMC }.ShowDialogWindowAsync(this);
        }

        private void OpenXR_Hello_XR_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Kills any running instances first so only the new one remains; errors in either
                // step are swallowed, so the click handler itself does not throw.
                foreach (var proc in Process.GetProcessesByName("Hello_XR"))
                {
                    proc.Kill();
                }
            }
            catch
            {

            }
            try
            {
                // The path is relative, so it resolves against the process working directory; the
                // -g D3D11 argument is passed unchanged.
                Process.Start(@"_Addons\Hello_XR\hello_xr.exe", @"-g D3D11");
            }
            catch
            {

            }
        }

        private void HideHapticsWarning_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the flag; the warning's visibility follows whatever is bound to
            // HideHapticsWarning.
            MotionPluginSettings.CurrentDevice.HideHapticsWarning = true;
        }

        /// <summary>
        /// Static, so one log window is shared by every instance of this panel.
        /// </summary>
        static SHMetroWindow logWindow = null;
        private void OpenLogsWindow_Click(object sender, RoutedEventArgs e)
        {
            // A second click focuses the existing window instead of creating another.
            if (logWindow != null)
            {
                logWindow.Focus();
                return;
            }
            logWindow = LoggingView.CreateWindow(MotionLogging.MotionLogContainer, 800, 800, "Motion logs");
            // Clearing the field on close lets the next click create a fresh window.
            logWindow.Closed += (s, ev) =>
            {
                logWindow = null; 
            };

        }
    }
}
