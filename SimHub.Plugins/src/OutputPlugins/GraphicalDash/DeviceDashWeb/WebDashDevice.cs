using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.Devices;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DeviceDashWeb
{
    /// <summary>
    /// A dashboard shown by the browsers that open the web server's remote dash page for this device
    /// (targetDeviceId = the root instance id); each connected browser registers itself here.
    /// </summary>
    public class WebDashDevice : CompositableDeviceInstance
    {
        private readonly List<IConnectedWebDashDevice> connections = new List<IConnectedWebDashDevice>();

        private WebDashSettings Settings { get; set; } = new WebDashSettings();

        public override string CompositeCode => "Dashboard";

        public override string CompositeLabel => "Dashboard";

        public bool ForceControlsOverride { get; internal set; }

        /// <summary>Tells this web dashboard apart from the others in the remote dash list.</summary>
        public string SubId { get; set; }

        /// <summary>Each browser keeps its last shown screens under this device.</summary>
        public bool SaveScreens => Settings.SaveScreens;

        /// <summary>A browser joined: it gets this device's display options.</summary>
        public void Register(IConnectedWebDashDevice connection)
        {
            connection.ForceLandscape = Settings.ForceLandscape;
            connection.DisableFullScreenButton = Settings.DisableFullScreenButton;
            connection.EnableOnDashMessaging = Settings.EnableOnDashMessaging;
            connection.FlipY = Settings.FlipY;
            lock (connections)
                connections.Add(connection);
        }

        public void Unregister(IConnectedWebDashDevice connection)
        {
            lock (connections)
                connections.Remove(connection);
        }

        private List<IConnectedWebDashDevice> GetConnections()
        {
            lock (connections)
                return connections.ToList();
        }

        /// <summary>The browsers read the game data from the web server themselves.</summary>
        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
        }

        public override void End()
        {
            foreach (var connection in GetConnections())
                connection.ForceDisconnect();
        }

        public override DeviceState GetDeviceState()
        {
            if (!Enabled)
                return DeviceState.Disabled;
            return GetConnections().Any(c => c.IsConnected) ? DeviceState.Connected : DeviceState.Scanning;
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield break;
        }

        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings) => JToken.FromObject(Settings);

        public override void SetSettings(JToken settings, bool isDefault)
        {
            if (settings != null)
                JsonConvert.PopulateObject(settings.ToString(), Settings);
        }

        public override void LoadDefaultSettings()
        {
            Settings = new WebDashSettings();
        }

        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield break;
        }

        private class WebDashSettings
        {
            public bool SaveScreens { get; set; } = true;
            public bool ForceLandscape { get; set; }
            public bool DisableFullScreenButton { get; set; }
            public bool EnableOnDashMessaging { get; set; } = true;
            public bool FlipY { get; set; }
        }
    }

    /// <summary>The web dashboard of a user-built device definition (its screen part).</summary>
    public class DescriptorWebDashDevice : WebDashDevice
    {
    }
}
