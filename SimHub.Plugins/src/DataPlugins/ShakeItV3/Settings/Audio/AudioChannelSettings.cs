using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio
{
    /// <summary>
    /// Level meter of one hardware channel of a sound output.
    /// </summary>
    public class AudioLevelInfo
    {
        public float RMSLevel { get; set; }
        public float PeakLevel { get; set; }
    }

    /// <summary>
    /// A sound card used for bass shakers: its channels mode (how many logical channels the effects
    /// are mixed to), which logical channel each hardware channel plays, its filters, latency and
    /// the state the FMOD output reports back.
    /// </summary>
    public class AudioChannelSettings : ChannelSettingsBase
    {
        private bool useLowPassFilter;
        private float lowPassFilter = 100;
        private bool useHighPassFilter;
        private float highPassFilter = 10;
        private bool isConnected;
        private bool isError;
        private bool isIdling;
        private int interfaceChannels;

        /// <summary>
        /// Raised when a filter setting changes; open outputs apply it at once.
        /// </summary>
        public event EventHandler FilterChanged;

        /// <summary>
        /// Raised when a hardware channel is routed to another logical channel.
        /// </summary>
        public event EventHandler ChannelRoutingChanged;

        public override DeviceType DeviceType => DeviceType.Audio;

        public override int ChannelCount => GetSoftwareChannels();

        [JsonIgnore]
        public override UserControl StatusControl => null;

        [JsonIgnore]
        public override UserControl SettingsControl => null;

        [JsonIgnore]
        public override BitmapSource Icon => null;

        public bool IsAsio { get; set; }

        public bool ControlVolume { get; set; }

        public AudioLatencyMode LatencyMode { get; set; }

        /// <summary>
        /// Logical channel played by each hardware channel; a hardware channel not listed plays the
        /// logical channel of its own index.
        /// </summary>
        public Dictionary<int, int> HardwareChannelsRouting { get; } = new Dictionary<int, int>();

        [JsonIgnore]
        public AudioLevelInfo[] LevelInfos { get; } = Enumerable.Range(0, 8).Select(i => new AudioLevelInfo()).ToArray();

        public bool UseLowPassFilter
        {
            get => useLowPassFilter;
            set { if (useLowPassFilter == value) return; useLowPassFilter = value; OnFilterChanged(nameof(UseLowPassFilter)); }
        }

        public float LowPassFilter
        {
            get => lowPassFilter;
            set { if (lowPassFilter == value) return; lowPassFilter = value; OnFilterChanged(nameof(LowPassFilter)); }
        }

        public bool UseHighPassFilter
        {
            get => useHighPassFilter;
            set { if (useHighPassFilter == value) return; useHighPassFilter = value; OnFilterChanged(nameof(UseHighPassFilter)); }
        }

        public float HighPassFilter
        {
            get => highPassFilter;
            set { if (highPassFilter == value) return; highPassFilter = value; OnFilterChanged(nameof(HighPassFilter)); }
        }

        private void OnFilterChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
            FilterChanged?.Invoke(this, EventArgs.Empty);
        }

        [JsonIgnore]
        public bool IsConnected
        {
            get => isConnected;
            set { if (isConnected == value) return; isConnected = value; RaisePropertyChanged(nameof(IsConnected)); }
        }

        [JsonIgnore]
        public bool IsError
        {
            get => isError;
            set { if (isError == value) return; isError = value; RaisePropertyChanged(nameof(IsError)); }
        }

        [JsonIgnore]
        public bool IsIdling
        {
            get => isIdling;
            set { if (isIdling == value) return; isIdling = value; RaisePropertyChanged(nameof(IsIdling)); }
        }

        /// <summary>
        /// Channels the opened interface has, as the output reports it.
        /// </summary>
        [JsonIgnore]
        public int InterfaceChannels
        {
            get => interfaceChannels;
            set { if (interfaceChannels == value) return; interfaceChannels = value; RaisePropertyChanged(nameof(InterfaceChannels)); }
        }

        /// <summary>
        /// Logical channels the effects are mixed to in the channels mode: 1 in mono, 4 in quad, 8
        /// in the custom modes, else 2.
        /// </summary>
        public int GetSoftwareChannels()
        {
            switch (Mode)
            {
                case ChannelsMode.Mono:
                    return 1;
                case ChannelsMode.Quad:
                    return 4;
                case ChannelsMode.Custom:
                case ChannelsMode.CustomGroup:
                    return 8;
                default:
                    return 2;
            }
        }

        public int GetLogicalChannelForHardwareChannel(int hardwareChannel)
        {
            return HardwareChannelsRouting.TryGetValue(hardwareChannel, out var logical) ? logical : hardwareChannel;
        }

        public void SetLogicalChannelForHardwareChannel(int hardwareChannel, int logicalChannel)
        {
            HardwareChannelsRouting[hardwareChannel] = logicalChannel;
            ChannelRoutingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hardware channels to open: enough for every logical channel and every routed hardware
        /// channel that plays one.
        /// </summary>
        public int GetRequiredHardwareChannelsCount()
        {
            var software = GetSoftwareChannels();
            var routed = HardwareChannelsRouting.Where(r => r.Value < software).Select(r => r.Key + 1).DefaultIfEmpty(0).Max();
            return Math.Max(software, routed);
        }

        /// <summary>
        /// The route of each opened hardware channel, as the routing screen lists it.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<AudioHardwareChannelRoute> HardwareChannelRoutes =>
            Enumerable.Range(0, Math.Max(InterfaceChannels, GetRequiredHardwareChannelsCount()))
                .Select(i => new AudioHardwareChannelRoute(i, GetLogicalChannelForHardwareChannel(i), i < InterfaceChannels))
                .ToList();
    }
}
