/*
 * Drives the haptic motors of three pedals (Clutch, Brake, Throttle, by channel index 0 to 2) from
 * ShakeIt channel values and exposes their per-pedal settings to the UI. Settings are read from
 * the ShakeIt settings store on every access, so replacing ShakeItSettings raises change
 * notifications for every property derived from it. UpdateOutput creates the device manager
 * lazily, applies the serial filter, builds one motor state per channel and sends them in one
 * Display call. Stop disposes the manager, and the next UpdateOutput creates a fresh one.
 */
using LanleLio;
using SimHub.BitmapDisplay.AlnoNor;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic.UI;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Enums;

using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic {
    public class SimagicMotorsWithFrequencyChannelsSettingsProvider : IShakeItChannelsInfoProvider, INotifyPropertyChanged {
        IUSBGenericManagerSerial<MotorStates> manager;
        protected List<ChannelInformation> channels;
        ShakeItSettings currentShakeItSettings;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual bool DisplaySerial => true;
        public virtual bool CanReverse => true;

        public string DefaultSettingsKey => "SimagicReactors";

        public virtual bool ShowNativeSupportWarning => true;

        /// <summary>
        /// Channel order sets the index used for settings, incoming values and motor states;
        /// subclasses can override it to change the channel set.
        /// </summary>
        protected virtual List<ChannelInformation> GetChannelsList() {
            return new List<ChannelInformation>{
                new ChannelInformation{Name = "Clutch"},
                new ChannelInformation{Name = "Brake"},
                new ChannelInformation{Name = "Throttle"}
            };
        }

        public SimagicMotorsWithFrequencyChannelsSettingsProvider() {
            this.channels = GetChannelsList();
        }

        public IEnumerable<DeviceSettingControl> GetSettingsControls() {
            yield return new DeviceSettingControl(new SimagicHapticSettingsUI() { SimagicHapticSettings = PedalsSettings }, 1, "Hardware settings");
        }

        /// <summary>
        /// The value is stored in the pedal settings, and the setter returns early on an equal
        /// value so no notification is raised.
        /// </summary>
        public string RequestedSerial {
            get => PedalsSettings.SerialNumber;
            set {
                if (string.Equals(this.RequestedSerial, value))
                    return;

                this.PedalsSettings.SerialNumber = value;
                RaisePropertyChanged(nameof(RequestedSerial));
            }
        }

        public bool UseRequestedSerial {
            get => PedalsSettings.UseRequestedSerial;
            set {
                if (this.UseRequestedSerial == value)
                    return;

                this.PedalsSettings.UseRequestedSerial = value;
                RaisePropertyChanged(nameof(UseRequestedSerial));
            }
        }

        /// <summary>
        /// Fetched on every access rather than cached, so it always reflects the current settings
        /// store; each access also re-binds the channel list and this provider onto the settings.
        /// </summary>
        SimagicHapticSettings PedalsSettings =>
            ShakeItSettings.SettingsStore.GetSettings<SimagicHapticSettings>().SetChannels(this.channels).SetProvider(this);

        public List<ChannelInformation> GetChannels(MotorsWithFrequencyOutputManagerBase manager) {
            return channels;
        }

        public ChannelActivation CreateDefaultActivationFor(FFBPlacement placement, MotorsWithFrequencyOutputManagerBase manager) {
            return new ChannelActivation() { IsEnabled = true };
        }

        public void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase, ShakeItProfile shakeItProfile) {
            // Mono aggregation is selected only when such an aggregate exists; otherwise the
            // container's current mode is kept.
            if (effectsContainerBase.EffectsAggregates.Any(i => i.Key == "Mono")) {
                effectsContainerBase.AggregationMode = "Mono";
            }
        }

        public void SetSettings(ShakeItSettings shakeItSettings) {
            ShakeItSettings = shakeItSettings;
        }

        public bool IsConnected => manager.IsConnected();

        public ShakeItSettings ShakeItSettings {
            get => currentShakeItSettings;
            private set {
                if (object.Equals(currentShakeItSettings, value))
                    return;

                currentShakeItSettings = value;
                // These properties all read through the settings, so listeners are told to refresh
                // them together whenever the settings object changes.
                RaisePropertyChanged(nameof(PedalsSettings));
                RaisePropertyChanged(nameof(RequestedSerial));
                RaisePropertyChanged(nameof(UseRequestedSerial));
                RaisePropertyChanged(nameof(ShakeItSettings));
            }
        }

        public void UpdateOutput(Dictionary<int, ChannelValue> values) {

            manager = manager ?? CreateManager();

            var pedalsSettings = PedalsSettings;
            // The inversion flag counts only when the device supports reversing.
            var reverse = pedalsSettings.IsInverted && CanReverse;

            if (DisplaySerial) {
                // A null serial leaves the manager without a requested serial, which is what it
                // always gets when DisplaySerial is off.
                manager.SetSerialNumber(UseRequestedSerial ? RequestedSerial : null);
            }
            else {
                manager.SetSerialNumber(null);
            }

            var motorStates = new MotorStates();

            for (int i = 0; i < channels.Count; i++) {
                var pedalSettings = pedalsSettings.GetPedalsSettings(i);

                var axisValue = 1d;

                // Axis states come from the current driver only if it implements
                // IAxisStatesDevice; otherwise they are null.
                var axisStates = (this.manager?.GetCurrentDriver() as IAxisStatesDevice)?.AxisStates;

                if (pedalSettings.BlockingMode == MotorsWithFrequencyChannelBlockingMode.DataPlugin) {
                    // When reversed, channel 0 reads axis 2 and channel 2 reads axis 0. A missing
                    // axis gives 1, so the pedal is treated as fully pressed and effects are not
                    // blocked.
                    axisValue = axisStates?.ElementAtOrDefault(reverse ? 2 - i : i) ?? 1;
                }
                else {
                    axisValue = pedalSettings.ExternalAxis.GetValue() ?? 1;
                }

                // The native reading shown to the user follows the same mapping, but a missing
                // axis defaults to 0 instead.
                pedalSettings.CurrentNativeValue = axisStates?.ElementAtOrDefault(reverse ? 2 - i : i) ?? 0;

                // MinimumPressure is a percentage. For example, 5 gives a threshold of 0.05, so an
                // axis at 0.03 is inactive unless BlockEffectsWhenNotPressed is off.
                pedalSettings.AxisActive = axisValue > pedalSettings.MinimumPressure / 100d || !pedalSettings.BlockEffectsWhenNotPressed;

                if (pedalSettings.AxisActive) {

                    // Frequency is truncated by the int cast, so 37.8 becomes 37. A channel with
                    // no incoming value gets frequency 0 and gain 0.
                    motorStates.States[i] = new MotorState() {
                        Frequency = (int)(values.GetValueOrDefault(i, null)?.Frequency ?? 0),
                        Gain = pedalSettings.ApplyFilter(values.GetValueOrDefault(i, null)?.Gain ?? 0),
                    };
                }

                // Testing overrides the computed state even when the pedal is inactive.
                // TestingGain is a percentage, so 50 becomes 0.5 before the filter.
                if (pedalSettings.IsTesting) {
                    motorStates.States[i] = new MotorState() {
                        Frequency = pedalSettings.TestingFrequency,
                        Gain = pedalSettings.ApplyFilter(pedalSettings.TestingGain / 100d),
                    };
                }

                // The gain actually sent to the motor is recorded for display.
                pedalSettings.LastValue = motorStates.States[i].Gain;
            }

            manager.Display(motorStates);
        }

        protected virtual IUSBGenericManagerSerial<MotorStates> CreateManager() {
            return new SimagicP1000Manager();
        }

        public void Stop() {
            // Clearing the field makes the next UpdateOutput create a new manager.
            manager?.Dispose();
            manager = null;
        }

        public FrequencyRange HardwareFrequencyRange() {
            return new FrequencyRange(10, 50);
        }

        internal IEnumerable<string> GetSerialNumbers() => manager.GetSerialNumbers();

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
