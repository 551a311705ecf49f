/*
 * Configures a motor device whose channel count, USB identifiers and frequency range are set at
 * runtime instead of being fixed by the type. ChannelsCount rebuilds the channel list, the
 * frequency properties feed HardwareFrequencyRange, and the vid, the pid and SharedDriverKey
 * decide which manager CreateManager builds. Because the base class keeps its manager once
 * created, those identifiers only affect a manager created after they change, for example after
 * Stop. Only external-axis blocking is offered, so the base class forces External blocking mode.
 */
using System;
using System.Collections.Generic;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Device;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.HapticDevices
{
    public class StandardProtocolMotorsChannelsSettingsProvider : MotorsWithFrequencyChannelsSettingsProvider<StandardProtocolMotorsSettings>
    {
        /// <summary>
        /// Defaults: six channels, and a vid/pid pair used whenever no shared driver key is set.
        /// </summary>
        private int channelsCount = 6;
        private int deviceVid = 0x8887;
        private int devicePid = 0x8810;
        private string sharedDriverKey;

        /// <summary>
        /// Virtual indirections read by CreateManager, so a subclass can pin the identifiers
        /// regardless of DeviceVid and DevicePid.
        /// </summary>
        protected virtual int Vid => this.DeviceVid;

        protected virtual int Pid => this.DevicePid;

        public int DeviceVid
        {
            get => this.deviceVid;
            set
            {
                if (this.deviceVid == value)
                    return;

                this.deviceVid = value;
                // Vid reads DeviceVid, so its binding is refreshed as well.
                this.OnPropertyChanged(nameof(this.Vid));
                this.OnPropertyChanged(nameof(this.DeviceVid));
            }
        }

        public int DevicePid
        {
            get => this.devicePid;
            set
            {
                if (this.devicePid == value)
                    return;

                this.devicePid = value;
                this.OnPropertyChanged(nameof(this.Pid));
                this.OnPropertyChanged(nameof(this.DevicePid));
            }
        }

        public int ChannelsCount
        {
            get => this.channelsCount;
            set
            {
                if (this.channelsCount == value)
                    return;

                // Clamps to 1 through 8: setting 12 stores 8 and setting 0 stores 1. The second
                // check skips the rebuild when clamping lands on the current value, e.g. 10 while
                // already at 8.
                var normalizedValue = Math.Max(1, Math.Min(8, value));
                if (this.channelsCount == normalizedValue)
                    return;

                this.channelsCount = normalizedValue;
                this.OnPropertyChanged(nameof(this.ChannelsCount));
                // The new list reaches the settings object on the next PedalsSettings read, which
                // passes channels to SetChannels.
                this.channels = this.GetChannelsList();
            }
        }

        public string SharedDriverKey
        {
            get => this.sharedDriverKey;
            set
            {
                if (string.Equals(this.sharedDriverKey, value, System.StringComparison.Ordinal))
                    return;

                this.sharedDriverKey = value;
                // DisplaySerial depends on the key, so its binding is refreshed.
                this.OnPropertyChanged(nameof(this.DisplaySerial));
                this.OnPropertyChanged(nameof(this.SharedDriverKey));
            }
        }
        private bool hasFrequency = true;

        public bool HasFrequency
        {
            get => hasFrequency;
            set
            {
                if (this.hasFrequency == value)
                    return;

                this.hasFrequency = value;
                this.OnPropertyChanged(nameof(HasFrequency));
            }
        }

        private int minimumFrequency = 1;
        private int maximumFrequency = 255;

        public int MinimumFrequency
        {
            get => this.minimumFrequency;
            set
            {
                if (this.minimumFrequency == value)
                    return;

                this.minimumFrequency = value;
                this.OnPropertyChanged(nameof(MinimumFrequency));
            }
        }

        public int MaximumFrequency
        {
            get => this.maximumFrequency;
            set
            {
                if (this.maximumFrequency == value)
                    return;

                this.maximumFrequency = value;
                this.OnPropertyChanged(nameof(MaximumFrequency));
            }
        }

        /// <summary>
        /// A non-blank shared driver key hides serial selection, and the base UpdateOutput then
        /// passes a null serial.
        /// </summary>
        public override bool DisplaySerial => string.IsNullOrWhiteSpace(SharedDriverKey);

        public override bool ShowNativeSupportWarning => false;

        public override bool CanReverse => false;

        public override bool CanBlockWithInternalAxis => false;

        public override FrequencyRange HardwareFrequencyRange()
        {
            // Clamps so the range is never negative or inverted: minimum -5 and maximum 3 give 0
            // to 3, while minimum 40 and maximum 20 give 40 to 40.
            var minimum = Math.Max(0, MinimumFrequency);
            var maximum = Math.Max(minimum, MaximumFrequency);
            return new FrequencyRange(minimum, maximum, HasFrequency);
        }

        protected override List<ChannelInformation> GetChannelsList()
        {
            var result = new List<ChannelInformation>();
            // Names are 1-based: three channels give Motor 1, Motor 2 and Motor 3.
            for (int i = 0; i < this.ChannelsCount; i++)
            {
                result.Add(new ChannelInformation
                {
                    Name = $"Motor {i + 1}",
                });
            }

            return result;
        }

        protected override IUSBGenericManagerSerial<LanleLio.MotorStates> CreateManager()
        {
            // A non-blank key selects the shared manager, and the vid and pid are then ignored.
            if (!string.IsNullOrWhiteSpace(this.SharedDriverKey))
                return new StandardProtocolSharedMotorsManager(this.SharedDriverKey);

            return new StandardProtocolMotorsManager(this.Vid, this.Pid);
        }
    }
}
