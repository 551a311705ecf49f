/*
 * Attaches ShakeIt haptics to a motors device, driven through an LED module's driver, a supplied
 * driver factory or a USB vid/pid pair. For the first two, a driver factory is registered under a
 * fresh key in StandardProtocolMotorsSharedDrivers, and End removes it. SetSettings or
 * LoadDefaultSettings must run first, because they build the wrapped ShakeIt plugin on the UI
 * thread. DataUpdate, GetSettingsControls and both loaders then push the device parameters and
 * driver key into the channel settings provider of up to three output managers reached from the
 * settings, so managers created later still receive them.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device
{
    using LanleLio.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices;
    using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
    using SimHub.Plugins.DataPlugins.ShakeItV3.Device.UI;
    using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
    using SimHub.Plugins.DataPlugins.ShakeItV3.UI;
    using SimHub.Plugins.Devices;
    using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
    using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
    using GameReaderCommon;
    using Newtonsoft.Json.Linq;

    public class StandardProtocolMotorsDeviceExtension : CompositableDeviceInstance
    {
        private readonly string sharedDriverKey;
        private readonly int vid;
        private readonly int pid;
        /// <summary>
        /// Null until SetSettings or LoadDefaultSettings builds it; each of those calls replaces it
        /// with a new instance.
        /// </summary>
        private ShakeITV3PluginDevice<MotorsWithFrequencyOutputManager, ShakeitSettingsMotorsWithFrequencyOutputManagerBase<MotorsWithFrequencyOutputManager, StandardProtocolMotorsChannelsSettingsProvider>> shakeITV3PluginBase;

        public StandardProtocolMotorsDeviceExtension(LedModuleDevice ledDevice, int motorsCount = 6, bool hasFrequency = true, int minimumFrequency = 1, int maximumFrequency = 255)
            : this(ledDevice, null, null, motorsCount, hasFrequency, minimumFrequency, maximumFrequency)
        {
        }

        /// <summary>
        /// Registers the given factory after the chained constructor has run, since that
        /// constructor gets no LED device and leaves the key unset.
        /// </summary>
        public StandardProtocolMotorsDeviceExtension(Func<IMotorsDriver> driverProvider, int motorsCount = 6, bool hasFrequency = true, int minimumFrequency = 1, int maximumFrequency = 255)
            : this(null, null, null, motorsCount, hasFrequency, minimumFrequency, maximumFrequency)
        {
            this.sharedDriverKey = Guid.NewGuid().ToString("N");
            StandardProtocolMotorsSharedDrivers.Register(this.sharedDriverKey, driverProvider);
        }

        /// <summary>
        /// Registers no driver, so the shared key stays null and providers get only the vid and
        /// pid.
        /// </summary>
        public StandardProtocolMotorsDeviceExtension(int vid, int pid, int motorsCount = 6, bool hasFrequency = true, int minimumFrequency = 1, int maximumFrequency = 255)
            : this(null, vid, pid, motorsCount, hasFrequency, minimumFrequency, maximumFrequency)
        {
        }

        /// <summary>
        /// Clamps motorsCount into 1..8 (12 becomes 8, 0 becomes 1), raises a negative minimum
        /// frequency to 0 and lifts the maximum to at least the minimum (minimum 10, maximum 5
        /// gives 10..10); a null vid or pid takes the default.
        /// </summary>
        private StandardProtocolMotorsDeviceExtension(LedModuleDevice ledDevice, int? vid, int? pid, int motorsCount, bool hasFrequency, int minimumFrequency, int maximumFrequency)
        {
            this.LedDevice = ledDevice;
            this.vid = vid ?? 0x8887;
            this.pid = pid ?? 0x8810;
            this.MotorsCount = Math.Max(1, Math.Min(8, motorsCount));
            this.HasFrequency = hasFrequency;
            this.MinimumFrequency = Math.Max(0, minimumFrequency);
            this.MaximumFrequency = Math.Max(this.MinimumFrequency, maximumFrequency);

            if (this.LedDevice != null)
            {
                this.sharedDriverKey = Guid.NewGuid().ToString("N");
                // The factory resolves the driver through the LED module settings on each call,
                // and yields null when any link is missing or the driver is not an IMotorsDriver.
                StandardProtocolMotorsSharedDrivers.Register(this.sharedDriverKey, () => this.LedDevice?.ledModuleSettings?.DeviceDriver?.GetDriverInstance() as IMotorsDriver);
            }
        }

        public LedModuleDevice LedDevice { get; }

        public int MotorsCount { get; }

        public bool HasFrequency { get; }

        public int MinimumFrequency { get; }

        public int MaximumFrequency { get; }

        public override string CompositeCode => "Haptics";

        public override string CompositeLabel => "Haptics";

        public override bool IsConnected => this.GetDeviceState() == DeviceState.Connected;

        /// <summary>
        /// True when this instance sits inside another device's composition; it switches the tab
        /// and settings titles.
        /// </summary>
        private bool IsComposed => !ReferenceEquals(this.RootInstance, this);

        #region IDevice

        /// <summary>
        /// Reapplies the device parameters on every update before forwarding data, so an output
        /// manager swapped in by a profile change is configured before it receives data.
        /// </summary>
        public override void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            this.ConfigureSharedDriver();
            this.shakeITV3PluginBase?.DataUpdate(pluginManager, ref data, this.ShouldBeRunning());
        }

        public override void End()
        {
            try
            {
                this.shakeITV3PluginBase?.End(PluginManager.Instance);
            }
            finally
            {
                // Runs even if ending the plugin throws, so the registry keeps no factory for an
                // ended instance; the vid/pid constructor registers nothing, so nothing is removed
                // for it.
                if (this.sharedDriverKey != null)
                {
                    StandardProtocolMotorsSharedDrivers.Unregister(this.sharedDriverKey);
                }
            }
        }

        /// <summary>
        /// A non-connected state from the LED module wins; otherwise the result is Scanning unless
        /// the output manager reports connected.
        /// </summary>
        public override DeviceState GetDeviceState()
        {
            if (this.LedDevice != null)
            {
                var sharedState = this.LedDevice.GetDeviceState();
                if (sharedState != DeviceState.Connected)
                {
                    return sharedState;
                }
            }

            // The != true test also covers a missing plugin and an output that is not an
            // IDeviceOutputManager.
            if ((this.shakeITV3PluginBase?.Output as IDeviceOutputManager)?.IsConnected != true)
            {
                return DeviceState.Scanning;
            }

            return DeviceState.Connected;
        }

        public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            // Empty until settings have been loaded and the plugin exists.
            return this.shakeITV3PluginBase?.GetDynamicButtonActions() ?? Enumerable.Empty<DynamicButtonAction>();
        }

        public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
        {
            // Serializes the current plugin settings; needs a prior SetSettings or
            // LoadDefaultSettings.
            return JToken.FromObject(this.shakeITV3PluginBase.Settings);
        }

        /// <summary>
        /// Iterator: nothing runs until enumeration starts, and InitTimer runs only once the caller
        /// has enumerated past the last output-manager control.
        /// </summary>
        public override IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            // Runs first so the output manager's controls reflect this device's channel count,
            // frequency range, driver key and title.
            this.ConfigureSharedDriver();

            yield return new DeviceSettingControl(new ShakeItV3SettingsEffectsProfile
            {
                ShakeItSettings = this.shakeITV3PluginBase.Settings
            }, 0, this.IsComposed ? "Haptics" : "Effects", DeviceSettingControlKind.None, true);

            yield return new DeviceSettingControl(new ShakeItDeviceControlsUI
            {
                ShakeItDeviceControlsSettings = ((ShakeItDeviceSettings<MotorsWithFrequencyOutputManager>)this.shakeITV3PluginBase.Settings).DeviceControlsSettings
            }, 9999, "Controls", DeviceSettingControlKind.Controls, true);

            foreach (var control in ((IDeviceOutputManager)this.shakeITV3PluginBase.Output).GetSettingsControls())
            {
                yield return control;
            }

            this.shakeITV3PluginBase.InitTimer();
        }

        public override void LoadDefaultSettings()
        {
            // Invoke runs the block synchronously on the WPF UI thread, so the new plugin is ready
            // when this method returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.shakeITV3PluginBase = new ShakeITV3PluginDevice<MotorsWithFrequencyOutputManager, ShakeitSettingsMotorsWithFrequencyOutputManagerBase<MotorsWithFrequencyOutputManager, StandardProtocolMotorsChannelsSettingsProvider>>("Test", "TEst", true);
                this.shakeITV3PluginBase.Init(PluginManager.Instance, null);
                // Settings.Init follows plugin Init, and ConfigureSharedDriver comes last so the
                // output managers just created receive the device parameters.
                this.shakeITV3PluginBase.Settings.Init();
                this.ConfigureSharedDriver();
            });
        }

        public override void SetSettings(JToken settings, bool isDefault)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.shakeITV3PluginBase = new ShakeITV3PluginDevice<MotorsWithFrequencyOutputManager, ShakeitSettingsMotorsWithFrequencyOutputManagerBase<MotorsWithFrequencyOutputManager, StandardProtocolMotorsChannelsSettingsProvider>>("Test", "TEst", true);
                // Same sequence as LoadDefaultSettings, but the plugin initialises from the given
                // settings token instead of null.
                this.shakeITV3PluginBase.Init(PluginManager.Instance, settings);
                this.shakeITV3PluginBase.Settings.Init();
                this.ConfigureSharedDriver();
            });
        }
        #endregion

        private void ConfigureSharedDriver()
        {
            // Covers the settings-level, current-profile and current output managers; a null
            // anywhere in a chain is skipped because Configure ignores null.
            this.Configure(this.shakeITV3PluginBase?.Settings?.OutputManager);
            this.Configure(this.shakeITV3PluginBase?.Settings?.CurrentProfile?.OutputManager);
            this.Configure(this.shakeITV3PluginBase?.Settings?.CurrentOutputManager);
        }

        private void Configure(IOutputManager outputManager)
        {
            // Only motors output managers whose provider is the standard-protocol one are changed;
            // other managers keep their settings.
            if (outputManager is MotorsWithFrequencyOutputManagerBase motorsOutput && 
                motorsOutput.ShakeItChannelsInfoProvider is StandardProtocolMotorsChannelsSettingsProvider settingsProvider)
            {
                settingsProvider.ChannelsCount = this.MotorsCount;
                settingsProvider.HasFrequency = this.HasFrequency;
                settingsProvider.MinimumFrequency = this.MinimumFrequency;
                settingsProvider.MaximumFrequency = this.MaximumFrequency;
                settingsProvider.SharedDriverKey = this.sharedDriverKey;
                settingsProvider.DeviceVid = this.vid;
                settingsProvider.DevicePid = this.pid;
                settingsProvider.SettingsTitle = this.IsComposed ? "Haptics settings" : "Hardware settings";
            }
        }
    }
}
