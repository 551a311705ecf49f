/*
 * Shows a graphical dashboard in a WPF window, either on a chosen monitor or at saved coordinates.
 * Settings are null until LoadDefaultSettings or SetSettings runs. Both replace the settings
 * object and call AttachEvents, so settings, playlist and button events reach the handlers below.
 * Two fields decide whether a window may be shown: closeReason records how the last window closed,
 * and forceOpened lets start, force-open or SetDashboard show a dash when the start condition is
 * false. TryOpenAt builds the window on the UI dispatcher, and Start hooks its events. The Closed
 * handler then clears the controller and records the reason.
 */
using Newtonsoft.Json.Linq;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice
{
    public partial class DashMonitorDevice : Devices.CompositableDeviceInstance, IBitmapDisplayDevice
    {
        /// <summary>
        /// Null means no close is recorded. The window's Closed handler sets it, and StopDash sets
        /// it to None. HasBeenManuallyClosed treats every value except MonitorLoss as a manual
        /// close.
        /// </summary>
        private CloseReason? closeReason;
        private NCalcEngineBase nCalcEngine = new NCalcEngineBase();
#pragma warning disable IDE0044 // Add readonly modifier

        /// <summary>
        /// This is the window currently shown, or null when there is none. Start assigns it, and
        /// CloseDash and the window's Closed handler clear it.
        /// </summary>
        private DashWindowController DashWindowController;

#pragma warning restore IDE0044 // Add readonly modifier

        private DashMonitorSettings Settings { get; set; }

        public override string CompositeCode => "Dashboard";

        public override string CompositeLabel => "Dashboard";

        /// <summary>
        /// AttachEvents copies this into Settings, so a change takes effect only the next time
        /// settings are loaded.
        /// </summary>
        public bool ForceControlsOverride { get; internal set; }

        /// <summary>
        /// Set by the start action, the force-open request and SetDashboard. It is cleared on every
        /// close and as soon as the start condition holds.
        /// </summary>
        private bool forceOpened = false;

        string _InformationMessage;

        /// <summary>
        /// The setter ignores values that are ordinal-equal to the current one. The message is kept
        /// here as well as in Settings so that it survives a settings reload.
        /// </summary>
        public string InformationMessage
        {
            get => _InformationMessage;
            private set
            {
                if (string.Equals(_InformationMessage, value, StringComparison.Ordinal))
                    return;
                _InformationMessage = value;
            }
        }

        /// <summary>
        /// Settings may still be null here. In that case LoadDefaultSettings or SetSettings copies
        /// the stored message into the new settings later.
        /// </summary>
        public void SetInformationMessage(string message)
        {
            InformationMessage = message;

            if (Settings != null)
                Settings.InformationMessage = InformationMessage;
        }

        private string GetContextID() => this.RootInstance.InstanceId.ToString();

        /// <summary>
        /// Returns the main dash, or the idle dash when UseIdleDashboard is on and no game is
        /// running. Either result may be null when no dashboard is assigned.
        /// </summary>
        private GraphicalDashItem GetExpectedDash(GameReaderCommon.GameData data)
        {
            GraphicalDashItem dash = Settings?.Dashboard?.DashboardEx;

            if (Settings.UseIdleDashboard && !data.GameRunning)
            {
                dash = Settings?.IdleDashboard?.DashboardEx;
            }

            return dash;
        }

        /// <summary>
        /// Returns the monitor description in Monitor mode, and "Custom location " plus the
        /// position text in either coordinate mode. It returns null when the chosen target has no
        /// value.
        /// </summary>
        private string GetAutomaticName()
        {
            switch (Settings.TargetLocationMode)
            {
                case TargetLocationMode.Monitor:

                    if (Settings.TargetMonitor.IsSet)
                        return Settings.TargetMonitor.Description;
                    break;

                case TargetLocationMode.SpecificCoordinates:

                    if (Settings.TargetWindowPositionSettings?.Position != null)
                        return "Custom location " + Settings.TargetWindowPositionSettings.Position.ToString();
                    break;

                case TargetLocationMode.LastCoordinates:

                    if (Settings.LastWindowPositionSettings?.Position != null)
                        return "Custom location " + Settings.LastWindowPositionSettings.Position.ToString();
                    break;

                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Examples: if the condition is false and nothing is forced, the window is closed and
        /// false is returned. If the condition is false but forceOpened is set, true is returned
        /// and the window stays. If the condition is true, forceOpened is cleared so the condition
        /// takes over from then on.
        /// </summary>
        private bool ProcessOpeningConditions(bool startCondition)
        {
            bool result = true;

            if (!startCondition)
            {
                if (!forceOpened)
                {
                    CloseDash();
                    closeReason = null;
                    result = false;
                }
            }
            else
            {
                forceOpened = false;
            }

            return result;
        }

        /// <summary>
        /// Closes and forgets the window and resets both flags, so the next open is decided from
        /// scratch.
        /// </summary>
        private void CloseDash()
        {
            this.DashWindowController?.Close();
            this.DashWindowController = null;
            closeReason = null;
            forceOpened = false;
        }

        /// <summary>
        /// The window belongs to the WPF UI thread, so the close is queued on its dispatcher and
        /// not awaited.
        /// </summary>
        public override void End()
        {
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                this.DashWindowController?.Close();
            });
        }

        /// <summary>
        /// Brightness is fixed for this device: it reads 0, the maximum is 1, and SetBrightness
        /// does nothing.
        /// </summary>
        public int GetBrightness()
        {
            return 0;
        }

        public string GetDashboard()
        {
            return Settings.Dashboard.Dashboard;
        }

        /// <summary>
        /// Both coordinate modes always report Connected. Monitor mode, and any other value,
        /// reports Scanning until a monitor is set and available.
        /// </summary>
        public override Devices.DeviceState GetDeviceState()
        {
            switch (Settings.TargetLocationMode)
            {
                case TargetLocationMode.LastCoordinates:
                case TargetLocationMode.SpecificCoordinates:
                    return Devices.DeviceState.Connected;

                case TargetLocationMode.Monitor:
                default:

                    if (!Settings.TargetMonitor.MonitorAvailable || !Settings.TargetMonitor.IsSet)
                        return Devices.DeviceState.Scanning;

                    return Devices.DeviceState.Connected;
            }
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            return Settings.GetDynamicButtonActions();
        }

        public int GetMaxBrightness()
        {
            return 1;
        }

        /// <summary>
        /// Serializes the whole settings object, whatever the two flags say.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            return JToken.FromObject(Settings);
        }

        /// <summary>
        /// Yields two pages: the main "Dash" settings at order -1, and the "Controls" page at order
        /// 99.
        /// </summary>
        public override IEnumerable<Devices.DeviceSettingControl> GetSettingsControls()
        {
            yield return new Devices.DeviceSettingControl(
               new DashMonitorDeviceSettingsControl()
               {
                   DashMonitorSettings = Settings,
                   DashMonitorDevice = this
               },
               -1,
               "Dash",
               Devices.DeviceSettingControlKind.None,
               false);

            yield return new Devices.DeviceSettingControl(
                new DashMonitorDeviceControls() { DashMonitorSettings = this.Settings }
                ,
                99,
                "Controls",
                Devices.DeviceSettingControlKind.Controls,
                false);

        }

        /// <summary>
        /// Every new settings instance needs AttachEvents, because all handlers are bound to that
        /// particular object.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            Settings = new DashMonitorSettings();
            Settings.InformationMessage = InformationMessage;
            Settings.Dashboard.Dashboard = "AIM GS-DASH";
            AttachEvents();
        }

        /// <summary>
        /// These members do nothing for a monitor dashboard.
        /// </summary>
        public void ReloadDashboard(string fileName) { }

        public void ReloadDashboardFromName(string dashboardCode)
        {
        }

        public void SetBrightness(int brightness)
        {
        }

        /// <summary>
        /// Clears any recorded close so a manually closed window may show the new dash. Unless
        /// StartMode is GameConnected, it also forces opening without a running game.
        /// </summary>
        public void SetDashboard(string dashboardCode)
        {
            Settings.Dashboard.Dashboard = dashboardCode;
            closeReason = null;
            if (Settings.StartMode != DashStartMode.GameConnected)
                forceOpened = true;
        }

        /// <summary>
        /// When isDefault is true the token is ignored and the same defaults as LoadDefaultSettings
        /// are built.
        /// </summary>
        public override void SetSettings(JToken settings, bool isDefault)
        {
            if (isDefault)
            {
                Settings = new DashMonitorSettings();
                Settings.Dashboard.Dashboard = "AIM GS-DASH";
                Settings.InformationMessage = InformationMessage;
            }
            else
            {
                Settings = settings.ToObject<DashMonitorSettings>();
                Settings.InformationMessage = InformationMessage;
            }

            AttachEvents();
        }

        /// <summary>
        /// The action is dropped when no window is open.
        /// </summary>
        public void TriggerAction(DashActions action)
        {
            this.DashWindowController?.TriggerActionInternal(action, true);
        }


        /// <summary>
        /// A new DashPlaylistManager is built on every call from the playlist settings and the
        /// current game name.
        /// </summary>
        private void AttachEvents()
        {
            Settings.TargetMonitorChanged += Settings_TargetSettingsChanged;
            Settings.TargetLocationModeChanged += Settings_TargetSettingsChanged;
            Settings.SaveCoordinatesRequested += Settings_SaveCoordinatesRequested;
            Settings.ReOpenRequested += Settings_ReOpenRequested;
            Settings.ActionTriggered += Settings_ActionTriggered;
            Settings.ActionBindingParameters.NextDashTriggered += (s, e) => { SwitchToNextDash(); };
            Settings.ActionBindingParameters.PreviousDashTriggered += (s, e) => { SwitchToPreviousDash(); };
            Settings.ForceOpenRequested += Settings_ForceOpenRequested;
            Settings.ForceControlsOverride = this.ForceControlsOverride;
            Settings.ActionBindingParameters.ToggleRunDashTriggered += ActionBindingParameters_ToggleRunDashTriggered;
            Settings.ActionBindingParameters.StopDashTriggered += ActionBindingParameters_StopDashTriggered;
            Settings.ActionBindingParameters.StartDashTriggered += ActionBindingParameters_StartDashTriggered;

            Settings.DashPlaylistManager = new DashPlaylistManager(Settings.DashPlaylistSettings, PluginManager.Instance.GameName);
            Settings.DashPlaylistManager.DashItemChanged += DashPlaylistManager_DashItemChanged;
            Settings.DashPlaylistManager.IdleDashItemChanged += DashPlaylistManager_IdleDashItemChanged;
        }

        /// <summary>
        /// Playlist changes are written into the settings, where GetExpectedDash reads the dash to
        /// show.
        /// </summary>
        private void DashPlaylistManager_IdleDashItemChanged(object sender, GraphicalDashItem e)
        {
            Settings.IdleDashboard.DashboardEx = e;
        }

        private void DashPlaylistManager_DashItemChanged(object sender, GraphicalDashItem e)
        {
            Settings.Dashboard.DashboardEx = e;
        }

        /// <summary>
        /// Clears any recorded close and forces opening, so the window can be shown even if it was
        /// manually closed or the start condition is false.
        /// </summary>
        private void ActionBindingParameters_StartDashTriggered(object sender, EventArgs e)
        {
            closeReason = null;
            forceOpened = true;
        }

        /// <summary>
        /// closeReason is assigned last, so the stop always ends with None, which
        /// HasBeenManuallyClosed counts as a manual close.
        /// </summary>
        private void ActionBindingParameters_StopDashTriggered(object sender, EventArgs e)
        {
            forceOpened = false;
            this.DashWindowController?.Close();
            closeReason = CloseReason.None;
        }

        /// <summary>
        /// An existing controller counts as running, so the toggle stops an open window and
        /// otherwise starts one.
        /// </summary>
        private void ActionBindingParameters_ToggleRunDashTriggered(object sender, EventArgs e)
        {
            if (DashWindowController != null)
            {
                ActionBindingParameters_StopDashTriggered(sender, e);
            }
            else
            {
                ActionBindingParameters_StartDashTriggered(sender, e);
            }
        }

        private void Settings_ForceOpenRequested(object sender, EventArgs e)
        {
            forceOpened = true;
        }

        private void SwitchToPreviousDash()
        {
            Settings.Dashboard.DashboardEx = Settings.DashPlaylistManager.GetPreviousDash(Settings.Dashboard);
        }

        private void SwitchToNextDash()
        {
            Settings.Dashboard.DashboardEx = Settings.DashPlaylistManager.GetNextDash(Settings.Dashboard);
        }

        private bool HasBeenManuallyClosed()
        {
            return closeReason.HasValue && closeReason.Value != CloseReason.MonitorLoss;
        }

        private void Settings_ActionTriggered(object sender, DashActions e)
        {
            this.DashWindowController?.TriggerActionInternal(e, true);
        }

        /// <summary>
        /// Clearing the recorded close lets a manually closed window be shown again.
        /// </summary>
        private void Settings_ReOpenRequested(object sender, EventArgs e)
        {
            closeReason = null;
        }

        /// <summary>
        /// Saving does nothing unless a window is open, because the position comes from the live
        /// window.
        /// </summary>
        private void Settings_SaveCoordinatesRequested(object sender, EventArgs e)
        {
            if (this.DashWindowController != null)
            {
                Settings.TargetWindowPositionSettings = this.DashWindowController.GetWindowPositionSettings();
            }
        }

        /// <summary>
        /// A changed target closes the current window and clears the close reason, so a window can
        /// open at the new target.
        /// </summary>
        private void Settings_TargetSettingsChanged(object sender, EventArgs e)
        {
            this.DashWindowController?.Close();
            closeReason = null;
        }

        /// <summary>
        /// Handlers are attached before Show so that no window event is missed. The Closed lambda's
        /// parameter hides the field of the same name, hence this.closeReason.
        /// </summary>
        private void Start(DashWindowController controller)
        {
            controller.Closed +=
                (DashWindowController s, CloseReason closeReason) =>
                {
                    Settings.LastWindowPositionSettings = controller.GetWindowPositionSettings();
                    this.closeReason = closeReason;
                    forceOpened = false;
                    this.DashWindowController = null;
                };
            controller.LastPlacementChanged +=
                (s, p) =>
                {
                    Settings.LastWindowPositionSettings = controller.GetWindowPositionSettings();
                };
            // The window's own switching is always cancelled. The device switches through the
            // playlist instead, unless the switch was forced or dedicated controls are in use.
            controller.OnSwitchNext += (c, a) =>
            {
                a.Cancel = true;
                if (!a.Forced && !Settings.UseDedicatedControlsEx)
                {
                    SwitchToNextDash();
                }
            };
            controller.OnSwitchPrevious += (c, a) =>
            {
                a.Cancel = true;
                if (!a.Forced && !Settings.UseDedicatedControlsEx)
                {
                    SwitchToPreviousDash();
                }
            };
            controller.Show();
            this.DashWindowController = controller;
        }

        /// <summary>
        /// Does nothing when the expected dash or its path is null. Otherwise it blocks on Wait
        /// until the window has been created and shown on the UI thread. The root instance id is
        /// passed as context only when SaveLastScreens is on, and button bindings are handed over
        /// only when dedicated controls are in use.
        /// </summary>
        private void TryOpenAt(WindowPositionSettings coordinates, GraphicalDashItem expectedDash)
        {
            string targetPath = expectedDash?.Path;
            if (targetPath != null)
            {
                System.Windows.Application.Current.Dispatcher.InvokeAsync(
                    () =>
                    {
                        DashWindowController dashboardWindow =
                            EditorModel.CreateDashboardWindow(
                                EditorModel.LoadFromFile(
                                    targetPath,
                                    false,
                                    Settings.SaveLastScreens ? this.GetContextID() : null),
                                new DashboardRunParameters()
                                {
                                    IsAutoStart = true,
                                    WindowPositionSettings = coordinates,
                                    CloseOnMonitorLoss = true,
                                    ExternalActionBindingParameters = Settings.UseDedicatedControlsEx ? Settings.ActionBindingParameters : null,
                                    TopMost = Settings.StartAlwaysOnTop
                                });

                        Start(dashboardWindow);
                    }).Wait();
            }
        }

        public void SetRotation(ScreenRotation screenRotation) { 
        
        }
    }
}
