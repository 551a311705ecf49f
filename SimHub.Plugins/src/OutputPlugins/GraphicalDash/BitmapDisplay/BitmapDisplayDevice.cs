using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist.UI;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay
{
    /// <summary>
    /// A bitmap screen added in the devices plugin, alone or inside a composite device: it holds the screen's
    /// settings (T) and the display manager they create (BitmapDisplaySettings.CreateManagerInstance), whose render
    /// thread draws the selected dashboard and sends each frame to the screen; each data update wakes that thread.
    /// </summary>
    public class BitmapDisplayDevice<T> : CompositableDeviceInstance, IBitmapDisplayDevice, IExternalDisplay, IExternalLedsControl where T : BitmapDisplaySettings
    {
        /// <summary>
        /// Keyed by the lowercased file name without folder or extension: "Dashes\MyDash.djson" and
        /// "mydash" share one store.
        /// </summary>
        private readonly ConcurrentDictionary<string, ExternalSettingsValuesStoreSettings> dashSettingsStores = new ConcurrentDictionary<string, ExternalSettingsValuesStoreSettings>();
        private string informationMessage;

        public BitmapDisplayDevice(T settings)
        {
            Settings = settings;
        }

        public T Settings { get; }

        public BitmapDisplayBase BitmapDisplayInstance => Settings.BitmapDisplayInstance;

        public override string CompositeLabel => "Screen";

        public override string CompositeCode => "Screen";

        public void SetInformationMessage(string message) => informationMessage = message;

        public override void Init(PluginManager pluginManager)
        {
            base.Init(pluginManager);
            // Init and DataUpdate both call this; it returns at once while a display instance
            // exists.
            StartManager();
        }

        /// <summary>
        /// Creates the display manager once (with the playlist that cycles the dashboards) and wakes its render thread.
        /// </summary>
        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            StartManager();
            Settings.DashPlaylistManager.UpdateState(ref data);
            BitmapDisplayInstance.StartRefresh();
        }

        private void StartManager()
        {
            // End clears the display instance, so the next call builds a new playlist manager and
            // display.
            if (BitmapDisplayInstance != null)
                return;
            // The playlist is built for the game running at that moment.
            Settings.DashPlaylistManager = new DashPlaylistManager(Settings.DashPlaylistSettings, PluginManager.Instance?.GameName);
            // The playlist's choices are written to the current and idle dashboards of the
            // settings.
            Settings.DashPlaylistManager.DashItemChanged += (s, e) => Settings.CurrentDashboard.DashboardEx = e;
            Settings.DashPlaylistManager.IdleDashItemChanged += (s, e) => Settings.CurrentIdleDashboard.DashboardEx = e;
            Settings.CreateManagerInstance().OwnerDevice = this;
        }

        public override void End()
        {
            // The display is cleared from the settings so a later Init or DataUpdate starts a new
            // one.
            BitmapDisplayInstance?.Dispose();
            Settings.BitmapDisplayInstance = null;
        }

        public override DeviceState GetDeviceState()
        {
            if (!Enabled || !Settings.Enabled)
                return DeviceState.Disabled;
            // IdleDash and IdleOff count as connected; every other status reports scanning.
            return Settings.Status == Status.Connected || Settings.Status == Status.IdleDash || Settings.Status == Status.IdleOff ? DeviceState.Connected : DeviceState.Scanning;
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            // Before the playlist manager exists there are no actions.
            return Settings.DashPlaylistManager?.GetDynamicActions() ?? new DynamicButtonAction[0];
        }

        /// <summary>
        /// The whole settings object is returned whatever the flags.
        /// </summary>
        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => JToken.FromObject(Settings);

        /// <summary>
        /// Saved values are read into the settings the device was made with (their kind and constructor values stay).
        /// </summary>
        public override void SetSettings(JToken settings, bool isDefault)
        {
            // Values are written over the existing settings; null leaves them untouched, and
            // isDefault makes no difference.
            if (settings != null)
                JsonConvert.PopulateObject(settings.ToString(), Settings);
        }

        public override void LoadDefaultSettings()
        {
        }

        /// <summary>
        /// The playlist of the screen's dashboards.
        /// </summary>
        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(new PlaylistSettingsControl { DashPlaylistManager = Settings.DashPlaylistManager }, 0, "Playlist", DeviceSettingControlKind.None);
        }

        /// <summary>
        /// Relative path by the root instance id, so a device inside a composite uses its root's
        /// folder.
        /// </summary>
        public string GetSettingsPath() => Path.Combine(@"PluginsData\Common\Devices", RootInstance.InstanceId.ToString());

        public void SetDashboard(string dashboardCode) => Settings.CurrentDashboard.Dashboard = dashboardCode;

        public string GetDashboard() => Settings.CurrentDashboard.Dashboard;

        public void TriggerAction(DashActions action) => Settings.TriggerAction(action.ToString());

        public void ReloadDashboard(string fileName) => BitmapDisplayInstance?.ForceDashReload();

        public void ReloadDashboardFromName(string dashboardCode) => BitmapDisplayInstance?.ForceDashReloadFromName(dashboardCode);

        public int GetBrightness() => Settings.BrightnessPreset.Brightness;

        public void SetBrightness(int brightness) => Settings.BrightnessPreset.Brightness = brightness;

        public int GetMaxBrightness() => Settings.MaxBrightness;

        public void SetRotation(ScreenRotation screenRotation)
        {
            // Portrait and PortraitReversed set portrait; LandscapeReversed and PortraitReversed
            // set the flip; Landscape clears both.
            Settings.Portrait = screenRotation == ScreenRotation.Portrait || screenRotation == ScreenRotation.PortraitReversed;
            Settings.FlipDisplay = screenRotation == ScreenRotation.LandscapeReversed || screenRotation == ScreenRotation.PortraitReversed;
        }

        /// <summary>
        /// One store of dashboard settings a dashboard file (folder, extension and case dropped).
        /// </summary>
        public ExternalSettingsValuesStoreSettings GetDashSettingsStore(string dashCode, string contextId)
        {
            // One store per dashboard for the device's lifetime, created on first request.
            return dashSettingsStores.GetOrAdd(Path.GetFileNameWithoutExtension(dashCode).ToLowerInvariant(), code => new ExternalSettingsValuesStoreSettings());
        }

        public bool Connected() => IsConnected;

        public int GetHardwareLedCount() => Settings.HardwareLEDs;

        public void SetLeds(Color[] colors) => Settings.ExternalLedsControllerData = colors;
    }
}
