/*
 * Drives a set of frequency-capable haptic motors from per-channel effect values, and exposes the
 * settings that the configuration screen binds to. The constructor builds the channel list once.
 * PedalsSettings resolves the settings object from the shared ShakeIt settings store each time it
 * is read. A USB manager is created lazily, the first time output or serial numbers are requested.
 * UpdateOutput picks the device serial, reads native axis positions from the current driver, and
 * decides per channel whether the pedal is pressed enough to pass effects. It then applies test
 * and correction overrides and sends one MotorStates batch. Subclasses change the channels, the
 * capabilities and the manager type through virtual members.
 */
using GameReaderCommon.Enums;
using SimHub.BitmapDisplay.AlnoNor;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public class MotorsWithFrequencyChannelsSettingsProvider<TSettings> : IShakeItChannelsInfoProvider, IChannelsSettingsProvider, INotifyPropertyChanged
        where TSettings : HapticSettingsBase, new()
    {
        /// <summary>
        /// Created on demand by EnsureManager and discarded by Stop; between those points it is
        /// null, which IsConnected reports as disconnected.
        /// </summary>
        private IUSBGenericManagerSerial<LanleLio.MotorStates> manager;

        /// <summary>
        /// Filled by GetChannelsList in the constructor; its order defines the channel index used
        /// for per-pedal settings, effect values, native axis lookups and motor states.
        /// </summary>
        protected List<ChannelInformation> channels;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Overrides the stored choice only when the device supports exactly one blocking source:
        /// external-only forces External and internal-only forces Native. With both sources, or
        /// with neither, the stored mode is returned unchanged.
        /// </summary>
        public BlockingMode GetForcedBlockingMode(BlockingMode blockingModeOriginal)
        {
            if (!HasBlockingChoice)
            {
                if (CanBlockWithExternalAxis)
                    return BlockingMode.External;
                if (CanBlockWithInternalAxis)
                    return BlockingMode.Native;
            }

            return blockingModeOriginal;
        }

        private string settingsTitle = "Hardware settings";

        /// <summary>
        /// When false, UpdateOutput always passes null to SetSerialNumber, whatever the user
        /// requested.
        /// </summary>
        public virtual bool DisplaySerial => true;

        /// <summary>
        /// Gates IsInverted: when false, native axis values are read in channel order even if
        /// inversion is set.
        /// </summary>
        public virtual bool CanReverse => true;

        public virtual bool CanBlockWithExternalAxis => true;

        public virtual bool CanBlockWithInternalAxis => true;

        public bool CanBlock => CanBlockWithExternalAxis || CanBlockWithInternalAxis;

        public bool HasBlockingChoice => CanBlockWithExternalAxis && CanBlockWithInternalAxis;

        public string DefaultSettingsKey => "SimagicReactors";

        public virtual bool ShowNativeSupportWarning => true;

        public virtual string InformationBanner => null;

        public virtual string SettingsTitle
        {
            get => this.settingsTitle;
            set
            {
                if (string.Equals(this.settingsTitle, value, System.StringComparison.Ordinal))
                    return;

                this.settingsTitle = value;
                this.OnPropertyChanged(nameof(this.SettingsTitle));
            }
        }

        public MotorsWithFrequencyChannelsSettingsProvider()
        {
            // GetChannelsList is virtual and runs here; by C# rules a subclass's field
            // initializers have already run at this point, but its constructor body has not.
            this.channels = GetChannelsList();
        }

        protected virtual List<ChannelInformation> GetChannelsList()
        {
            return new List<ChannelInformation>
            {
                new ChannelInformation { Name = "Clutch" },
                new ChannelInformation { Name = "Brake" },
                new ChannelInformation { Name = "Throttle" },
            };
        }

        /// <summary>
        /// Yields a single hardware panel bound to the current settings instance and titled from
        /// SettingsTitle; because this is an iterator, both are read only when the sequence is
        /// enumerated.
        /// </summary>
        public IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(
                         new HapticSettingsUI { SimagicHapticSettings = this.PedalsSettings }
                        , 1
                        , this.SettingsTitle
                        , DeviceSettingControlKind.None
                        , false);
        }

        /// <summary>
        /// Stored on the settings object rather than on the provider, so it follows whichever
        /// settings SetSettings installed.
        /// </summary>
        public string RequestedSerial
        {
            get => this.PedalsSettings.SerialNumber;
            set
            {
                if (string.Equals(RequestedSerial, value, System.StringComparison.Ordinal))
                    return;

                this.PedalsSettings.SerialNumber = value;
                this.OnPropertyChanged(nameof(this.RequestedSerial));
            }
        }

        public bool UseRequestedSerial
        {
            get => this.PedalsSettings.UseRequestedSerial;
            set
            {
                if (UseRequestedSerial == value)
                    return;

                this.PedalsSettings.UseRequestedSerial = value;
                OnPropertyChanged(nameof(UseRequestedSerial));
            }
        }

        /// <summary>
        /// We call this to make sure we have the correct instance in the device
        /// </summary>
        public TSettings PedalsSettings => (TSettings)ShakeItSettings.SettingsStore
            .GetSettings<TSettings>()
            .SetChannels(channels)
            .SetProvider(this);


        /// <summary>
        /// The manager argument is not read; every caller receives the same list instance.
        /// </summary>
        public List<ChannelInformation> GetChannels(MotorsWithFrequencyOutputManagerBase manager)
        {
            return this.channels;
        }

        /// <summary>
        /// Every placement gets an enabled activation with otherwise default values; neither
        /// argument is read.
        /// </summary>
        public ChannelActivation CreateDefaultActivationFor(FFBPlacement placement, MotorsWithFrequencyOutputManagerBase manager)
        {
            var result = new ChannelActivation();

            result.IsEnabled = true;
            return result;
        }

        /// <summary>
        /// Switches to Mono only when the container offers an aggregate with that key; otherwise
        /// the current aggregation mode stays.
        /// </summary>
        public void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile)
        {
            if (effectsContainerBase.EffectsAggregates.Any(i => i.Key == "Mono"))
            {
                // default to Mono rendering mode
                effectsContainerBase.AggregationMode = "Mono";
            }
        }

        public void SetSettings(ShakeItSettings shakeItSettings)
        {
            ShakeItSettings = shakeItSettings;
        }

        public ShakeItSettings ShakeItSettings
        {
            get => this.shakeItSettings;
            private set
            {
                // Replacing the settings source changes what PedalsSettings, RequestedSerial and
                // UseRequestedSerial resolve to, so all three are notified along with this
                // property.
                if (object.Equals(this.shakeItSettings, value))
                    return;

                this.shakeItSettings = value;
                this.OnPropertyChanged(nameof(this.PedalsSettings));
                this.OnPropertyChanged(nameof(this.RequestedSerial));
                this.OnPropertyChanged(nameof(this.UseRequestedSerial));
                this.OnPropertyChanged(nameof(this.ShakeItSettings));
            }
        }

        ShakeItSettings shakeItSettings;

        /// <summary>
        /// Builds and sends one frame of motor states. The manager is ensured first because the
        /// serial selection and the driver lookup below both use it.
        /// </summary>
        public void UpdateOutput(Dictionary<int, ChannelValue> values)
        {
            EnsureManager();
            var settings = this.PedalsSettings;

            // Inversion is honoured only if the device can reverse.
            var reverse = settings.IsInverted && CanReverse;

            if (DisplaySerial)
            {
                this.manager.SetSerialNumber(UseRequestedSerial ? this.RequestedSerial : null);
            }
            else // if we cannot choose a device, ensure we don't change the selection
            {
                this.manager.SetSerialNumber(null);
            }

            var states = new LanleLio.MotorStates();
            var currentDriver = this.manager?.GetCurrentDriver();
            // Native axis values exist only when the current driver implements IAxisStatesDevice;
            // otherwise currentNativeAxis is null and the fallbacks below apply.
            var axisStatesDevice = currentDriver as LanleLio.IAxisStatesDevice;
            var currentNativeAxis = axisStatesDevice?.AxisStates;
            for (int i = 0; i < channels.Count; i++)
            {
                var pedalSettings = settings.GetPedalsSettings(i);

                // Determine axis value to use for blocking.
                double axisValue = 1.0;

                switch (pedalSettings.BlockingMode)
                {
                    case BlockingMode.Native:
                        // With reverse on and three channels, channel 0 reads native index 2 and
                        // channel 2 reads index 0. With no native axis list the value falls back
                        // to 1.0, so the pedal counts as pressed.
                        axisValue = currentNativeAxis?.ElementAtOrDefault(reverse? channels.Count - 1 -i : i) ?? 1.0;
                        break;
                    default:
                        // An external axis that yields no value also counts as fully pressed.
                        axisValue = pedalSettings.ExternalAxis.GetValue() ?? 1.0;
                        break;
                }

                // Update live display of native axis value (even when unblocked).
                pedalSettings.CurrentNativeValue = currentNativeAxis?.ElementAtOrDefault(reverse ? channels.Count - 1 - i : i) ?? 0.0;

                // Determine whether pedal should drive effects.
                pedalSettings.AxisActive =
                    axisValue > (pedalSettings.MinimumPressure / 100) ||
                    !pedalSettings.BlockEffectsWhenNotPressed;

                // MinimumPressure is a percentage, so the default 2 requires an axis value above
                // 0.02. With BlockEffectsWhenNotPressed off, the channel is active whatever the
                // axis reads.
                if (pedalSettings.AxisActive)
                {
                    // Frequency is truncated to int; a channel with no entry in values sends
                    // frequency 0 and passes gain 0 through the correction curve.
                    states.States[i] = new LanleLio.MotorState
                    {
                        Frequency = (int) (values.GetValueOrDefault(i)?.Frequency ?? 0),
                        Gain = pedalSettings.ApplyFilter(values.GetValueOrDefault(i)?.Gain ?? 0)
                    };
                }

                // Checked after the active test so a running test pulse overrides both live values
                // and blocking; TestingGain is a percentage, so the default 100 sends 1.0 into the
                // filter.
                if (pedalSettings.IsTesting)
                {
                    states.States[i] = new LanleLio.MotorState
                    {
                        Frequency = pedalSettings.TestingFrequency,
                        Gain = pedalSettings.ApplyFilter(pedalSettings.TestingGain / 100),
                    };
                }

                // Records the gain actually placed in the state for this channel, for live
                // display.
                pedalSettings.LastValue = states.States[i].Gain;
            }

            // All channels go to the device in a single call per frame.
            this.manager.Display(states);

            // Refreshes IsConnected after each send so bindings follow the manager's state.
            this.UpdateIsConnected();
        }

        private void EnsureManager()
        {
            // Creates the manager only once; later changes to whatever CreateManager reads have no
            // effect until Stop discards this instance.
            this.manager = this.manager ?? this.CreateManager();
            return;
        }

        protected virtual IUSBGenericManagerSerial<LanleLio.MotorStates> CreateManager()
        {
            return new SimagicP1000Manager();
        }

        /// <summary>
        /// Disposes and drops the manager so the next UpdateOutput or GetSerialNumbers builds a
        /// fresh one, then reports disconnected.
        /// </summary>
        public void Stop()
        {
            this.manager?.Dispose();
            this.manager = null;
            this.UpdateIsConnected();
        }

        private void UpdateIsConnected()
        {
            // A missing manager counts as disconnected.
            this.IsConnected = this.manager?.IsConnected() == true;
        }

        private bool isConnected;

        public bool IsConnected
        {
            get => isConnected;
            private set
            {
                if (this.isConnected == value) return;

                this.isConnected = value;
                this.OnPropertyChanged(nameof(this.IsConnected));
            }
        }

        /// <summary>
        /// Default range read by the pedal settings: minimum 10, maximum 50, with frequency control
        /// supported.
        /// </summary>
        public virtual FrequencyRange HardwareFrequencyRange()
        {
            return new FrequencyRange(10, 50, true);
        }

        /// <summary>
        /// Creates the manager if needed, so listing serials can open it before any output has been
        /// sent.
        /// </summary>
        public IEnumerable<string> GetSerialNumbers()
        {
            EnsureManager();
            return this.manager.GetSerialNumbers();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
