using System.IO;
using GameReaderCommon;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice
{
    public partial class DashMonitorDevice
    {
        /// <summary>
        /// Path of the dashboard in the open window. It is compared on each update so the window
        /// switches only when the path changes.
        /// </summary>
        private string openedDashPath;

        /// <summary>
        /// Each data update: the playlist picks the dashboard, the start mode says whether it must be
        /// shown, and the window is opened at its target (a monitor, fixed or last coordinates),
        /// closed, or switched to the picked dashboard. A dashboard closed by hand stays closed until
        /// it is started or reopened.
        /// </summary>
        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            if (Settings == null)
                return;
            // The status values are published before the opening check, so they stay current even
            // while the window stays closed.
            Settings.DashPlaylistManager?.UpdateState(ref data);
            AutomaticName = GetAutomaticName();
            Settings.IsRunning = DashWindowController != null;
            Settings.ManuallyClosed = HasBeenManuallyClosed();
            Settings.ForceOpened = forceOpened;

            if (!ProcessOpeningConditions(GetStartCondition(pluginManager, data)) || HasBeenManuallyClosed())
                return;

            var expectedDash = GetExpectedDash(data);
            if (DashWindowController != null)
            {
                // A null expected path keeps the current dashboard instead of switching to
                // nothing.
                if (expectedDash?.Path != null && expectedDash.Path != openedDashPath)
                {
                    openedDashPath = expectedDash.Path;
                    DashWindowController.SwitchDash(expectedDash, Settings.SaveLastScreens ? GetContextID() : null);
                }
                return;
            }

            // A window is only opened while the device is connected. The path is recorded before
            // opening so the next update does not switch again.
            if (GetDeviceState() != Devices.DeviceState.Connected)
                return;
            openedDashPath = expectedDash?.Path;
            TryOpenAt(GetTargetPosition(), expectedDash);
        }

        private bool GetStartCondition(PluginManager pluginManager, GameData data)
        {
            // Replays block opening only when the option is both shown and enabled.
            if (Settings.IgnoreReplays && Settings.ShowIgnoreReplaysOption && data.GameReplay)
                return false;
            switch (Settings.StartMode)
            {
                case DashStartMode.SimHubStart:
                    return true;
                case DashStartMode.GameProcessDetected:
                    return data.RunningGameProcessDetected || data.GameRunning;
                case DashStartMode.GameConnected:
                    return data.GameRunning;
                case DashStartMode.Computed:
                    // The formula reads through the current plugin manager. A result of 0, or the
                    // 0 default when it cannot be evaluated, keeps the dashboard closed.
                    nCalcEngine.PluginManager = pluginManager;
                    return nCalcEngine.ParseValueOrDefault(Settings.ComputedOpeningCondition, 0.0) != 0;
                default:
                    return false;
            }
        }

        private WindowPositionSettings GetTargetPosition()
        {
            switch (Settings.TargetLocationMode)
            {
                case TargetLocationMode.SpecificCoordinates:
                    // Without saved coordinates, the window gets only the always-on-top choice.
                    return Settings.TargetWindowPositionSettings ?? new WindowPositionSettings { TopMost = Settings.StartAlwaysOnTop };
                case TargetLocationMode.LastCoordinates:
                    return Settings.LastWindowPositionSettings ?? new WindowPositionSettings { TopMost = Settings.StartAlwaysOnTop };
                default:
                    // Default target: full screen over the chosen monitor's bounds, closing when
                    // that monitor is lost.
                    var bounds = Settings.TargetMonitor.Monitor.Bounds;
                    return new WindowPositionSettings
                    {
                        IsFullScreen = true,
                        TargetScreen = Settings.TargetMonitor.Monitor,
                        Position = new System.Windows.Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height),
                        TopMost = Settings.StartAlwaysOnTop,
                        CloseOnMonitorLoss = true,
                    };
            }
        }

        public ExternalSettingsValuesStoreSettings GetDashSettingsStore(string dashCode, string contextId) => Settings.GetDashSettingsStore(dashCode, contextId);

        public string GetSettingsPath() => Path.Combine(@"PluginsData\Common\Devices", RootInstance.InstanceId.ToString());
    }
}
