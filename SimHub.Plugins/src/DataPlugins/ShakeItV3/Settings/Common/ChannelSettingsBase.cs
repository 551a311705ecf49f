using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GameReaderCommon.Enums;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common
{
    /// <summary>
    /// One output device (a sound card, a motors board, a pad...): its channels, how effects are
    /// routed to them (by the channels mode from each effect's placement, or per effect in the
    /// custom modes), and its per-channel gains.
    /// </summary>
    public abstract class ChannelSettingsBase : INotifyPropertyChanged
    {
        private string _Name;
        private bool _IsEnabled;
        private bool _Available;
        private ChannelsMode _Mode;
        private List<ChannelsEntry> _EffectToChannelsMaps;
        /// <summary>
        /// Routes of the fixed modes, one per placement, shared by every effect with that
        /// placement. The field is private, so it is never saved, and it is rebuilt on demand after
        /// a mode change.
        /// </summary>
        private readonly ConcurrentDictionary<string, EffectToChannelsMap> builtInMaps = new ConcurrentDictionary<string, EffectToChannelsMap>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);

        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Raised when the channels mode changes; open outputs rebuild on it.
        /// </summary>
        public event EventHandler ModeChanged;

        #region Static info
        [JsonIgnore]
        public abstract DeviceType DeviceType { get; }

        [JsonIgnore]
        public abstract int ChannelCount { get; }

        [JsonIgnore]
        public abstract UserControl StatusControl { get; }

        [JsonIgnore]
        public abstract UserControl SettingsControl { get; }

        [JsonIgnore]
        public abstract BitmapSource Icon { get; }

        [JsonIgnore]
        public virtual UserControl ExtraChannelsSettings => null;
        #endregion

        public string OutputId { get; set; }

        public string Name
        {
            get => _Name;
            set { if (_Name == value) return; _Name = value; RaisePropertyChanged(nameof(Name)); }
        }

        public virtual bool IsEnabled
        {
            get => _IsEnabled;
            set { if (_IsEnabled == value) return; _IsEnabled = value; RaisePropertyChanged(nameof(IsEnabled)); }
        }

        [JsonIgnore]
        public bool Available
        {
            get => _Available;
            set { if (_Available == value) return; _Available = value; RaisePropertyChanged(nameof(Available)); }
        }

        [JsonIgnore]
        public ShakeItSettings Settings { get; set; }

        public ChannelsMode Mode
        {
            get => _Mode;
            set
            {
                if (_Mode == value) return;
                _Mode = value;
                // The cached routes and the effects list were built for the old mode. Dropping
                // them makes the next GetMap call and list read route by the new mode.
                builtInMaps.Clear();
                _EffectToChannelsMaps = null;
                RaisePropertyChanged(nameof(Mode));
                // The gains set is looked up by mode name, so it changes with the mode too.
                RaisePropertyChanged(nameof(GlobalChannelsSettingsEx));
                ModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [JsonIgnore]
        public bool IsCustomMode => Mode == ChannelsMode.Custom || Mode == ChannelsMode.CustomGroup;

        /// <summary>
        /// The per-channel gains of the device, one set per channels mode.
        /// </summary>
        public ConcurrentDictionary<string, EffectToChannelsMap> GlobalChannelsSettings { get; } = new ConcurrentDictionary<string, EffectToChannelsMap>();

        [JsonIgnore]
        public EffectToChannelsMap GlobalChannelsSettingsEx
        {
            get
            {
                // Keyed by the mode's enum name, which is also the saved JSON key: renaming a
                // ChannelsMode member leaves its saved gains under a key nothing reads.
                // ChannelsCount is set on every read so the map follows the device's channel
                // count.
                var map = GlobalChannelsSettings.GetOrAdd(Mode.ToString(), k => new EffectToChannelsMap());
                map.ChannelsCount = ChannelCount;
                return map;
            }
        }

        /// <summary>
        /// The per-effect routes of the custom modes, keyed by container id and placement.
        /// </summary>
        public ConcurrentDictionary<string, EffectToChannelsMap> EffectToChannelsMapStore { get; } = new ConcurrentDictionary<string, EffectToChannelsMap>();

        /// <summary>
        /// The current profile's effects with their routes, as the custom map screen lists them;
        /// set to null to have it built again.
        /// </summary>
        [JsonIgnore]
        public List<ChannelsEntry> EffectToChannelsMaps
        {
            get
            {
                if (_EffectToChannelsMaps == null)
                {
                    var profile = Settings?.CurrentProfile;
                    // Built lazily and cached until set to null; with no settings or no profile
                    // the list is empty. Placements must be unique within a container, because
                    // ToDictionary throws on a repeated key.
                    _EffectToChannelsMaps = profile == null ? new List<ChannelsEntry>() : profile.GetAllContainers(true)
                        .Select(c => new ChannelsEntry
                        {
                            Name = c.ContainerName,
                            Group = c.Description,
                            Channels = c.Effects.ToDictionary(e => e.Placement.ToString(), e => GetMap(new EffectOutput { Container = c, Effect = e }, c))
                        }).ToList();
                }
                return _EffectToChannelsMaps;
            }
            set
            {
                _EffectToChannelsMaps = value;
                RaisePropertyChanged(nameof(EffectToChannelsMaps));
            }
        }

        /// <summary>
        /// The channels an effect goes to: in the custom modes its own saved route (first built
        /// from its placement), otherwise the route its placement takes in the channels mode.
        /// </summary>
        public EffectToChannelsMap GetMap(EffectOutput effectOutput, EffectsContainerBase container)
        {
            var placement = effectOutput.Effect.Placement;
            if (IsCustomMode)
            {
                // The key is container id, underscore, placement name, so the same placement in
                // two containers gets two routes. In both custom modes a new route starts from the
                // four-channel layout, whatever the device's count.
                var map = EffectToChannelsMapStore.GetOrAdd(container.ContainerId + "_" + placement,
                    k => RouteByPlacement(ChannelsMode.Quad, placement));
                // A stored route may have been made for another channel count, so the count is
                // refreshed on every read.
                map.ChannelsCount = ChannelCount;
                return map;
            }
            return builtInMaps.GetOrAdd(placement.ToString(), k => RouteByPlacement(Mode, placement));
        }

        /// <summary>
        /// Channel 1 is left / front left / front, 2 right / front right / rear, 3 rear left,
        /// 4 rear right; a placement with no side goes to every channel.
        /// </summary>
        private EffectToChannelsMap RouteByPlacement(ChannelsMode mode, FFBPlacement placement)
        {
            var count = ChannelCount;
            var all = Enumerable.Range(0, count).ToArray();
            // Lateral placements count as a side and, for the front and rear ones, as an end too.
            // Steering wheel and low placements have a side only. A placement with none of the
            // four flags is centred.
            bool isLeft = placement == FFBPlacement.Left || placement == FFBPlacement.FrontLeft || placement == FFBPlacement.RearLeft || placement == FFBPlacement.LowLeft
                          || placement == FFBPlacement.FrontLeftLaterale || placement == FFBPlacement.RearLeftLaterale || placement == FFBPlacement.SteeringWheelLeftLateral;
            bool isRight = placement == FFBPlacement.Right || placement == FFBPlacement.FrontRight || placement == FFBPlacement.RearRight || placement == FFBPlacement.LowRight
                           || placement == FFBPlacement.FrontRightLaterale || placement == FFBPlacement.RearRightLaterale || placement == FFBPlacement.SteeringWheelRightLateral;
            bool isFront = placement == FFBPlacement.Front || placement == FFBPlacement.FrontLeft || placement == FFBPlacement.FrontRight
                           || placement == FFBPlacement.FrontLeftLaterale || placement == FFBPlacement.FrontRightLaterale;
            bool isRear = placement == FFBPlacement.Rear || placement == FFBPlacement.RearLeft || placement == FFBPlacement.RearRight
                          || placement == FFBPlacement.RearLeftLaterale || placement == FFBPlacement.RearRightLaterale;
            int[] channels;
            switch (mode)
            {
                case ChannelsMode.Mono:
                    channels = all;
                    break;
                case ChannelsMode.StereoFR:
                    channels = isFront ? new[] { 0 } : isRear ? new[] { 1 } : new[] { 0, 1 };
                    break;
                case ChannelsMode.FrontLR:
                case ChannelsMode.RearLR:
                    // Front-only or rear-only pairs: an effect at the other end goes to no
                    // channel, e.g. Rear in FrontLR gets an empty route, while a centred effect
                    // goes to both channels.
                    bool wrongEnd = mode == ChannelsMode.FrontLR ? isRear : isFront;
                    channels = wrongEnd ? new int[0] : isLeft ? new[] { 0 } : isRight ? new[] { 1 } : new[] { 0, 1 };
                    break;
                case ChannelsMode.Quad:
                case ChannelsMode.Custom:
                case ChannelsMode.CustomGroup:
                    // With fewer than four channels the quad layout falls back to left/right
                    // stereo.
                    if (count < 4)
                        goto default;
                    var quad = new List<int>();
                    // Each flag removes the channels on the opposite side or end. With 4 channels,
                    // FrontLeft gives {0}, Left gives {0, 2}, Front gives {0, 1}, and a centred
                    // placement gives all four.
                    if (!isRear && !isRight) quad.Add(0);
                    if (!isRear && !isLeft) quad.Add(1);
                    if (!isFront && !isRight) quad.Add(2);
                    if (!isFront && !isLeft) quad.Add(3);
                    channels = quad.ToArray();
                    break;
                default:
                    channels = isLeft ? new[] { 0 } : isRight ? new[] { 1 } : new[] { 0, 1 };
                    break;
            }
            // Channels past the device's count are dropped, e.g. the stereo {0, 1} on a
            // one-channel device becomes {0}.
            return new EffectToChannelsMap().Route(count, channels.Where(c => c < count).ToArray());
        }

        /// <summary>
        /// Back to full gain on every channel of the current mode.
        /// </summary>
        public virtual void RestoreAdvancedDefaults()
        {
            // Only the current mode's gains are reset; 100 is full gain.
            foreach (var m in GlobalChannelsSettingsEx.Maps)
            {
                m.Value.Gain = 100;
                m.Value.IsEnabled = true;
            }
        }

        /// <summary>
        /// Forgets the per-effect routes and channel gains.
        /// </summary>
        public virtual void Clear()
        {
            EffectToChannelsMapStore.Clear();
            GlobalChannelsSettings.Clear();
            builtInMaps.Clear();
            EffectToChannelsMaps = null;
            RaisePropertyChanged(nameof(GlobalChannelsSettingsEx));
        }

        public virtual void CopyFrom(ChannelSettingsBase source)
        {
            // Clearing first means keys the source lacks don't survive. Copies go into new maps,
            // so the two devices never hold the same map instances.
            Clear();
            foreach (var m in source.GlobalChannelsSettings)
                GlobalChannelsSettings.GetOrAdd(m.Key, k => new EffectToChannelsMap()).CopyFrom(m.Value);
            foreach (var m in source.EffectToChannelsMapStore)
                EffectToChannelsMapStore.GetOrAdd(m.Key, k => new EffectToChannelsMap()).CopyFrom(m.Value);
            // Mode is set after the maps so that ModeChanged listeners see the copied gains. When
            // the mode is unchanged the setter does nothing, hence the extra notification below.
            Mode = source.Mode;
            RaisePropertyChanged(nameof(GlobalChannelsSettingsEx));
        }
    }
}
