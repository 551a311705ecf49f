/*
 * Holds the settings for a constant wind and writes its fixed Gain into the selected channels of
 * OutputStatus. Update ignores game data: when enabled, each selected channel gets Gain and the
 * rest get 0; when disabled, all three are 0. CreateActions registers mute and gain controls that
 * reach the settings through a delegate. The gain methods read their step from the owning Profile,
 * so Profile must be set first.
 */
using System;
using System.ComponentModel;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.ProfilesCommon.Annotations;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public class StaticWindSettings<TOutput> : IWindSettings, IWindActivation, INotifyPropertyChanged
        where TOutput : IWindOutput, new()
    {
        public int Gain
        {
            get => gain;
            set
            {
                if (gain == value) return;
                gain = value;
                OnPropertyChanged(PropertyNames.Gain);
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                OnPropertyChanged(PropertyNames.IsEnabled);
            }
        }

        public bool UseLeftChannel
        {
            get => useLeftChannel;
            set
            {
                if (useLeftChannel == value) return;
                useLeftChannel = value;
                OnPropertyChanged(PropertyNames.UseLeftChannel);
            }
        }

        public bool UseRightChannel
        {
            get => useRightChannel;
            set
            {
                if (useRightChannel == value) return;
                useRightChannel = value;
                OnPropertyChanged(PropertyNames.UseRightChannel);
            }
        }

        public bool UseCenterChannel
        {
            get => useCenterChannel;
            set
            {
                if (useCenterChannel == value) return;
                useCenterChannel = value;
                OnPropertyChanged(PropertyNames.UseCenterChannel);
            }
        }

        public bool EnableInRace
        {
            get => enableInRace;
            set
            {
                if (enableInRace == value) return;
                enableInRace = value;
                OnPropertyChanged(PropertyNames.EnableInRace);
            }
        }

        /// <summary>
        /// The settings come through a delegate, so each action looks up the current instance when
        /// it runs and follows profile switches.
        /// </summary>
        public static void CreateActions(PluginManager pm, Func<StaticWindSettings<TOutput>> ws)
        {
            // The three callbacks turn the effect off, turn it on and toggle it.
            pm.AddAction<ShakeItWindPlugin>("StaticWind.MuteToggle", false, (p, s) => { ws.Invoke().IsEnabled = false; },
                (p, s) => { ws.Invoke().IsEnabled = true; }, (p, s) => { ws.Invoke().IsEnabled = !ws.Invoke().IsEnabled; });
            pm.AddAction<ShakeItWindPlugin>("StaticWind.IncreaseGain", (p, s) => ws.Invoke().IncreaseGain());
            pm.AddAction<ShakeItWindPlugin>("StaticWind.DecreaseGain", (p, s) => ws.Invoke().DecreaseGain());
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive == value) return;
                isActive = value;
                OnPropertyChanged(PropertyNames.IsActive);
            }
        }

        [JsonIgnore]
        public OutputStatus OutputStatus { get; } = new OutputStatus();

        private int gain = 100;
        /// <summary>
        /// No initializer, so static wind starts disabled until turned on.
        /// </summary>
        private bool isEnabled;
        private bool useLeftChannel = true;
        private bool useRightChannel = true;
        private bool useCenterChannel = true;


        [JsonIgnore]
        public WindProfile<TOutput> Profile
        {
            get => profile;
            internal set
            {
                if (Equals(profile, value)) return;
                profile = value;
                OnPropertyChanged(PropertyNames.Profile);
            }
        }

        private WindProfile<TOutput> profile;
        /// <summary>
        /// While false, WindBase uses dynamic wind during a race even when dynamic wind is
        /// disabled, which then gives zero output.
        /// </summary>
        private bool enableInRace = false;
        private bool isActive;

        public void Update(GameData data)
        {
            if (!IsEnabled)
            {
                OutputStatus.Left = 0;
                OutputStatus.Right = 0;
                OutputStatus.Center = 0;
            }
            else
            {
                // The integer Gain is written straight into each selected channel as a percentage.
                OutputStatus.Left = UseLeftChannel ? Gain : 0;
                OutputStatus.Right = UseRightChannel ? Gain : 0;
                OutputStatus.Center = UseCenterChannel ? Gain : 0;
            }
        }

        public void IncreaseGain()
        {
            // Clamped to 0..100: with a step of 10, Gain 95 rises to 100 and, in DecreaseGain, 5
            // falls to 0.
            Gain = (Gain + Profile.Settings.IncrementSteps).Clamp(0, 100);
            this.ShowGainMessage();
        }

        public void DecreaseGain()
        {
            Gain = (Gain - Profile.Settings.IncrementSteps).Clamp(0, 100);
            this.ShowGainMessage();
        }

        public double GetGain()
        {
            return Gain;
        }

        public PluginMessage GetMessage()
        {
            return Profile.Settings.StaticWindMessage;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
