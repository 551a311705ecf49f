/*
 * Device-level haptic settings, with inversion, serial-number selection and per-channel pedal
 * settings. The concrete subclass decides how pedal settings are stored per index. Call
 * SetChannels and SetProvider after construction, because neither Channels nor the provider is
 * serialized. SetChannels gives each pedal entry its channel information. The provider supplies
 * the serial numbers. Property setters raise change notifications only when the value really
 * changes.
 */
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public abstract class HapticSettingsBase : AbstractSettingsBase
    {
        /// <summary>
        /// Supplied through SetProvider and excluded from JSON. It stays null until SetProvider is
        /// called.
        /// </summary>
        private IChannelsSettingsProvider _MotorsWithFrequencyChannelsSettingsProvider;

        [JsonIgnore]
        public IChannelsSettingsProvider MotorsWithFrequencyChannelsSettingsProvider
        {
            get
            {
                return _MotorsWithFrequencyChannelsSettingsProvider;
            }
            private set
            {
                // Equals compares the providers, so setting the same provider again raises no
                // change notification.
                if (Equals(_MotorsWithFrequencyChannelsSettingsProvider, value))
                {
                    return;
                }

                _MotorsWithFrequencyChannelsSettingsProvider = value;
                OnPropertyChanged(nameof(MotorsWithFrequencyChannelsSettingsProvider));
            }
        }
        private bool _IsInverted = false;

        public bool IsInverted
        {
            get
            {
                return _IsInverted;
            }
            set
            {
                if (_IsInverted == value)
                {
                    return;
                }

                _IsInverted = value;
                OnPropertyChanged(nameof(IsInverted));
            }
        }

        /// <summary>
        /// Each subclass decides how the entry for a channel index is stored. This base class calls
        /// it with positions 0, 1, 2 and so on, one for each channel.
        /// </summary>
        public abstract PedalSettings GetPedalsSettings(int index);

        [JsonIgnore]
        public IEnumerable<PedalSettings> Settings
        {
            get
            {
                // The getter is lazy: it walks Channels again on every enumeration. It yields the
                // pedal settings at the same position as each channel, so three channels give
                // indexes 0, 1 and 2.
                int idx = 0;
                foreach (var c in Channels)
                {
                    yield return GetPedalsSettings(idx);
                    idx++;
                }
            }
        }

        internal HapticSettingsBase SetChannels(List<ChannelInformation> channels)
        {
            // Assigning through the property raises a Channels change only if the list differs
            // from the current one.
            Channels = channels;

            int idx = 0;
            foreach (var c in channels)
            {
                // Entries for positions with no stored settings are created here, so after this
                // loop every channel has a pedal entry that holds its ChannelInformation.
                GetPedalsSettings(idx).ChannelInformation = c;
                idx++;
            }
            // Returns this so that SetChannels and SetProvider can be chained after construction.
            return this;
        }
        internal HapticSettingsBase SetProvider(IChannelsSettingsProvider MotorsWithFrequencyChannelsSettingsProvider)
        {
            this.MotorsWithFrequencyChannelsSettingsProvider = MotorsWithFrequencyChannelsSettingsProvider;
            return this;
        }
        private string _SerialNumber;

        public string SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
            set
            {
                if (string.Equals(_SerialNumber, value))
                {
                    return;
                }

                _SerialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        private bool _UseRequestedSerial = false;

        public bool UseRequestedSerial
        {
            get
            {
                return _UseRequestedSerial;
            }
            set
            {
                if (_UseRequestedSerial == value)
                {
                    return;
                }

                _UseRequestedSerial = value;
                OnPropertyChanged(nameof(UseRequestedSerial));
            }
        }

        /// <summary>
        /// Requires SetProvider to have been called first, because the call goes straight to the
        /// provider.
        /// </summary>
        internal IEnumerable<string> GetSerialNumbers() => MotorsWithFrequencyChannelsSettingsProvider.GetSerialNumbers();

        /// <summary>
        /// Ignored by JSON, so after loading it is null until SetChannels supplies the list again.
        /// </summary>
        List<ChannelInformation> _Channels;

        [JsonIgnore]
        public List<ChannelInformation> Channels
        {
            get
            {
                return _Channels;
            }
            private set
            {
                if (Equals(_Channels, value))
                {
                    return;
                }

                _Channels = value;
                OnPropertyChanged(nameof(Channels));
            }
        }
    }
}
