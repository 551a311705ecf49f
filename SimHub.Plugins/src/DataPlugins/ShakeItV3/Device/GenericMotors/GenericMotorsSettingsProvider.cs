/*
 * Turns per-channel haptic values into motor commands for a pedal-style device, holding
 * per-channel tuning in a settings object drawn from the ShakeIt settings store. Subclasses pick
 * the hardware by supplying a manager through CreateManager, and may replace the default
 * three-channel list. UpdateOutput is the per-frame path: it creates the manager on first use,
 * applies the serial choice, decides per channel whether the axis is active or under test, and
 * then sends one MotorStates to the device. Stop disposes the manager so that the next
 * UpdateOutput opens a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanleLio;
using GameReaderCommon.Enums;
using log4net.Repository.Hierarchy;
using SimHub.BitmapDisplay.Core;
using SimHub.BitmapDisplay.AlnoNor;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.Simagic;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using ShakeItSettings = SimHub.Plugins.DataPlugins.ShakeItV3.Settings.ShakeItSettings;
using HwFreqRange =   SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.FrequencyRange;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.GenericMotors
{
    public abstract class GenericMotorsSettingsProvider : IShakeItChannelsInfoProvider,
                                                         System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created lazily by UpdateOutput and cleared by Stop; null until the first output frame.
        /// </summary>
        private IHapticManager manager;
        /// <summary>
        /// Fixed at construction; channel positions here are the indices used for per-channel
        /// settings, incoming values and motor states.
        /// </summary>
        protected List<ChannelInformation> channels;
        private  ShakeItSettings _shakeItSettings;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected abstract IHapticManager CreateManager();

        public virtual bool CanReverse => true;

        public string DefaultSettingsKey => "GenericMotors";

        protected virtual List<ChannelInformation> GetChannelsList()
        {
            return new List<ChannelInformation>
                   {
                       new ChannelInformation { Name = "Clutch" },
                       new ChannelInformation { Name = "Brake" },
                       new ChannelInformation { Name = "Throttle" }
                   };
        }

        /// <summary>
        /// GetChannelsList is virtual and runs here, before any subclass constructor body, so
        /// overrides must not rely on subclass fields.
        /// </summary>
        public  GenericMotorsSettingsProvider()
        {
            channels = GetChannelsList();
            
        }

        public IEnumerable<DeviceSettingControl> GetSettingsControls()
        {
            yield return new DeviceSettingControl(new DataPlugins.ShakeItV3.Device.GenericMotors.UI.MotorsSettingsUI
                                                  {
                                                      SimagicHapticSettings = PedalsSettings
                                                  }, 1, "Hardware settings", DeviceSettingControlKind.None, false)
            ;
        }

        /// <summary>
        /// Both serial properties store their values in the store-backed settings rather than on
        /// this provider, so they follow whatever settings are current.
        /// </summary>
        public string RequestedSerial
        {
            get => PedalsSettings.SerialNumber;
            set
            {
                if (string.Equals(RequestedSerial, value, StringComparison.Ordinal))
                {
                    return;
                }

                PedalsSettings.SerialNumber = value;
                OnPropertyChanged(nameof(RequestedSerial));
            }
        }
        public bool UseRequestedSerial
        {
            get => PedalsSettings.UseRequestedSerial;
            set
            {
                if (UseRequestedSerial == value)
                {
                    return;
                }
                PedalsSettings.UseRequestedSerial = value;
                OnPropertyChanged(nameof(UseRequestedSerial));
            }
        }

        /// <summary>
        /// Each access re-fetches the settings and re-attaches the channel list and this provider,
        /// so callers always see the current store entry wired to this instance.
        /// </summary>
        private MotorsHapticSettings PedalsSettings => ShakeItSettings.SettingsStore.GetSettings<MotorsHapticSettings>().SetChannels(channels).SetProvider(this);
        public List<ChannelInformation> GetChannels(MotorsWithFrequencyOutputManagerBase manager)
        {
            return channels;
        }
        public ChannelActivation CreateDefaultActivationFor(FFBPlacement placement,
                                                            MotorsWithFrequencyOutputManagerBase manager)
        {
            return new ChannelActivation
                   {
                       IsEnabled = true
                   };
        }

        /// <summary>
        /// The aggregation mode is switched to "Mono" only when the container offers an aggregate
        /// with that key; otherwise it is left unchanged.
        /// </summary>
        public void LoadDefaultPlatformSettings(EffectsContainerBase effectsContainerBase,
                                                ShakeItProfile shakeItProfile)
        {
            if (effectsContainerBase.EffectsAggregates.Any(i => i.Key == "Mono"))
            {
                effectsContainerBase.AggregationMode = "Mono";
            }
        }

        public void SetSettings(ShakeItSettings shakeItSettings)
        {
            ShakeItSettings = shakeItSettings;
        }

        public bool IsConnected => manager.IsConnected();

        public ShakeItSettings ShakeItSettings
        {
            get => _shakeItSettings;
            // The derived properties read through these settings, so their change notifications
            // are raised as well, to refresh bound views.
            private set
            {
                if (Equals(_shakeItSettings, value))
                {
                    return;
                }
                _shakeItSettings = value;
                OnPropertyChanged(nameof(PedalsSettings));
                OnPropertyChanged(nameof(RequestedSerial));
                OnPropertyChanged(nameof(UseRequestedSerial));
                OnPropertyChanged(nameof(ShakeItSettings));
            }
        }

        public void UpdateOutput(Dictionary<int, ChannelValue> values)
        {
            manager = manager ?? CreateManager();
            // Passing null when the requested serial is not in use leaves the choice of device to
            // the manager.
            manager.SetSerialNumber(UseRequestedSerial ? RequestedSerial : null);

            var motorStates = new MotorStates();
            for (int i = 0; i < channels.Count; i++)
            {
                var cSettings = PedalsSettings.GetPedalsSettings(i);
                // Native mode reads the device's own axis, external mode reads the assigned
                // axis. A missing reading counts as 1 (fully pressed), so effects are not blocked
                // for lack of data.
                var axisState =
                    cSettings.BlockingMode == BlockingMode.Native ? manager?.AxisStates()?.ElementAtOrDefault(i) ?? 1 :
                    cSettings.ExternalAxis.GetValue() ?? 1;
                // Records the raw device reading for display; a missing value shows as 0 here,
                // unlike the blocking check above, which falls back to 1.
                cSettings.CurrentNativeValue = manager?.AxisStates()?.ElementAtOrDefault(i) ?? 0;
                // MinimumPressure is a percentage: the default of 2 gives a threshold of 0.02, so
                // a reading of 0.01 blocks the channel unless BlockEffectsWhenNotPressed is off,
                // in which case the channel is always active.
                cSettings.AxisActive = (axisState > cSettings.MinimumPressure / 100) || !cSettings.BlockEffectsWhenNotPressed;
                
                if (cSettings.AxisActive)
                {
                    motorStates.States[i] = new MotorState
                                            {
                                                Frequency = (int)(values.GetValueOrDefault(i)?.Frequency ?? 0),
                                                Gain = cSettings.ApplyFilter(values.GetValueOrDefault(i)?.Gain ?? 0)
                                            };
                }

                // A running test takes priority over game output, even on a blocked axis;
                // TestingGain 100 becomes a gain of 1.0 before the correction curve is applied.
                if(cSettings.IsTesting )
                {
                    motorStates.States[i] = new MotorState()
                                            {
                                                Gain = cSettings.ApplyFilter( cSettings.TestingGain/100)
                                            };
                }
                // Stores the gain actually sent, after filtering, so that the UI can show what the
                // motor received.
                cSettings.LastValue = motorStates.States[i].Gain;
            }

            manager.Display(motorStates);
        }

        /// <summary>
        /// Disposing and clearing lets the next UpdateOutput call create and configure a new
        /// manager.
        /// </summary>
        public void Stop()
        {
            manager?.Dispose();
            manager = null;
        }

        public HwFreqRange HardwareFrequencyRange()
        {
            return new HwFreqRange(10, 50);
        }

        internal IEnumerable<string> GetSerialNumbers()
        {
            return manager.GetSerialNumbers();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
