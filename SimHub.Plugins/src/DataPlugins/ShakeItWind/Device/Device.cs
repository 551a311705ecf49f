/*
 * Adapts a wind output device to the WindBase processing loop and exposes button actions for
 * controlling it. The adapter owns an IWindDeviceOutput. It forwards each computed OutputStatus to
 * that output together with the serial number chosen in OutputSettings, and it closes the output
 * when the plugin ends. WindDeviceControls holds ten DynamicButtonAction instances that toggle the
 * device, or mute or change the gain of the static, dynamic or current wind settings. Those
 * actions read the adapter's settings only when invoked, so they follow profile changes.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItWind.Settings;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Device
{
    public class WindBaseDeviceAdapter : WindBase
    {
        /// <summary>
        /// Serial number requested on the previous send, compared on each send to detect a change
        /// of target device.
        /// </summary>
        private string lastSerialNumber;

        public override void End(PluginManager pluginManager)
        {
            Output.Close();

            base.End(pluginManager);
        }

        public IWindDeviceOutput Output { get; }
        [JsonIgnore]
        public WindDevice WindDevice { get; }

        public WindDeviceControls ControlSettings { get; }
        public DeviceWindOutputSettings OutputSettings { get; } = new DeviceWindOutputSettings();

        public WindBaseDeviceAdapter(IWindDeviceOutput output, WindDevice windDevice) : base()
        {
            // This runs before Output and WindDevice are assigned, which works because the control
            // lambdas dereference Adapter only when a button fires, not during construction.
            ControlSettings = new WindDeviceControls(this);

            Output = output;
            WindDevice = windDevice;
        }

        protected override void CloseDevices() => Output.Close();

        protected override void SendToDevices()
        {
            // A change of requested serial closes the open connection, so the following Send can
            // open the new device. Example: last "A" and now "B" closes; a first call with
            // UseSerialNumber off compares null to null and does not close. Outputs without serial
            // numbers never close here.
            if(Output.HasSerialNumber && lastSerialNumber != OutputSettings.GetSerialNumber())
            {
                CloseDevices();
            }

            Output.Send(Settings.OutputStatus, OutputSettings.GetSerialNumber());
            // Recorded after sending, so the next call compares against the serial that was
            // actually requested.
            lastSerialNumber = OutputSettings.GetSerialNumber();
        }

        public override bool ShowEnableToggle => false;
    }

    public class WindDeviceControls
    {
        public WindDeviceControls(WindBaseDeviceAdapter adapter)
        {
            Adapter = adapter;

            // Flips the device's Enabled flag; with both other callbacks null, only the last
            // handler is set.
            EnableToggle = new DynamicButtonAction(nameof(EnableToggle), null, null, (p, s) => Adapter.WindDevice.Enabled = !Adapter.WindDevice.Enabled);

            // Looked up on each invocation, so a profile switch redirects these buttons to the new
            // profile's settings.
            Func<IWindSettings> staticWindSettings = () => Adapter.Settings.CurrentProfile.StaticWindSettings;
            StaticWindMuteToggle = new DynamicButtonAction(nameof(StaticWindMuteToggle), (p, s) => staticWindSettings().Disable(), (p, s) => staticWindSettings().Enable(), (p, s) => staticWindSettings().ToggleActivation());
            // These two increase and decrease buttons each use their own name.
            StaticWindIncreaseGain = new DynamicButtonAction(nameof(StaticWindIncreaseGain), null, null, (p, s) => staticWindSettings().IncreaseGain());
            StaticWindDecreaseGain = new DynamicButtonAction(nameof(StaticWindDecreaseGain), null, null, (p, s) => staticWindSettings().DecreaseGain());

            Func<IWindSettings> dynamicWindSettings = () => Adapter.Settings.CurrentProfile.DynamicWindSettings;
            DynamicWindMuteToggle = new DynamicButtonAction(nameof(DynamicWindMuteToggle), (p, s) => dynamicWindSettings().Disable(), (p, s) => dynamicWindSettings().Enable(), (p, s) => dynamicWindSettings().ToggleActivation());
            DynamicWindIncreaseGain = new DynamicButtonAction(nameof(DynamicWindIncreaseGain), null, null, (p, s) => dynamicWindSettings().IncreaseGain());
            DynamicWindDecreaseGain = new DynamicButtonAction(nameof(DynamicWindDecreaseGain), null, null, (p, s) => dynamicWindSettings().DecreaseGain());

            // Resolved through the adapter at press time, so these buttons act on whichever wind
            // setting GetCurrentSetting returns at that moment.
            Func<IWindSettings> currentSetting = () => Adapter.GetCurrentSetting();
            CurrentModeMuteToggle = new DynamicButtonAction(nameof(DynamicWindMuteToggle), (p, s) => currentSetting().Disable(), (p, s) => currentSetting().Enable(), (p, s) => currentSetting().ToggleActivation());
            CurrentModeIncreaseGain = new DynamicButtonAction(nameof(DynamicWindIncreaseGain), null, null, (p, s) => currentSetting().IncreaseGain());
            CurrentModeDecreaseGain = new DynamicButtonAction(nameof(DynamicWindDecreaseGain), null, null, (p, s) => currentSetting().DecreaseGain());
        }


        #region Action Properties

        public DynamicButtonAction EnableToggle { get; }

        public DynamicButtonAction CurrentModeMuteToggle { get; }
        public DynamicButtonAction CurrentModeIncreaseGain { get; }
        public DynamicButtonAction CurrentModeDecreaseGain { get; }

        // Static Wind

        public DynamicButtonAction StaticWindMuteToggle { get; }
        public DynamicButtonAction StaticWindIncreaseGain { get; }
        public DynamicButtonAction StaticWindDecreaseGain { get; }

        // Dynamic Wind

        public DynamicButtonAction DynamicWindMuteToggle { get; }
        public DynamicButtonAction DynamicWindIncreaseGain { get; }
        public DynamicButtonAction DynamicWindDecreaseGain { get; }
        [JsonIgnore]
        public WindBaseDeviceAdapter Adapter { get; }

        #endregion

        /// <summary>
        /// Yields all ten actions in a fixed order: the device toggle first, then the current-mode,
        /// static and dynamic groups; each enumeration re-reads the properties.
        /// </summary>
        internal IEnumerable<DynamicButtonAction> GetDynamicButtonActions()
        {
            yield return EnableToggle;
            yield return CurrentModeMuteToggle;
            yield return CurrentModeIncreaseGain;
            yield return CurrentModeDecreaseGain;
            yield return StaticWindMuteToggle;
            yield return StaticWindIncreaseGain;
            yield return StaticWindDecreaseGain;
            yield return DynamicWindMuteToggle;
            yield return DynamicWindIncreaseGain;
            yield return DynamicWindDecreaseGain;
        }
    }
}
