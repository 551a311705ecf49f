/*
 * Holds the constant-level wind settings: one gain from 0 to 100 and an on/off switch per channel.
 * Update writes that gain, or 0, to the left, right and centre outputs, optionally bends it
 * through the correction spline, and copies the result into OutputStatus in a finally block.
 * CreateActions registers mute and gain actions that fetch the current instance through a delegate
 * each time they run. DynamicWindSettings also reads Gain for its idle channels, and the gain
 * steps read their step size from the linked Profile.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using GameReaderCommon;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public class StaticWindSettings : IWindSettings, IWindActivation, INotifyPropertyChanged
    {
        /// <summary>
        /// A percentage; the step methods keep it within 0–100, but the setter itself accepts any
        /// int.
        /// </summary>
        public int Gain
        {
            get => gain;
            set
            {
                if (gain == value) return;
                gain = value;
                this.NotifyPropertyChanged(nameof(Gain));
            }
        }



        /// <summary>
        /// Off by default, because the field has no initializer, so Update writes zeros until the
        /// mode is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                this.NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool UseLeftChannel
        {
            get => useLeftChannel;
            set
            {
                if (useLeftChannel == value) return;
                useLeftChannel = value;
                this.NotifyPropertyChanged(nameof(UseLeftChannel));
            }
        }

        public bool UseRightChannel
        {
            get => useRightChannel;
            set
            {
                if (useRightChannel == value) return;
                useRightChannel = value;
                this.NotifyPropertyChanged(nameof(UseRightChannel));
            }
        }

        public bool UseCenterChannel
        {
            get => useCenterChannel;
            set
            {
                if (useCenterChannel == value) return;
                useCenterChannel = value;
                this.NotifyPropertyChanged(nameof(UseCenterChannel));
            }
        }

        public bool EnableInRace
        {
            get => enableInRace;
            set
            {
                if (enableInRace == value) return;
                enableInRace = value;
                this.NotifyPropertyChanged(nameof(EnableInRace));
            }
        }

        private int gain = 100;

        private bool isEnabled;

        private bool useLeftChannel = true;

        private bool useRightChannel = true;

        private bool useCenterChannel = true;

        private bool enableInRace;

        private bool isActive;

        private WindProfile profile;

        /// <summary>
        /// Each handler calls ws() when it runs instead of capturing one instance, so it acts on
        /// whatever object the delegate returns at that moment; the three mute handlers turn
        /// IsEnabled off, turn it on, or invert it.
        /// </summary>
        public static void CreateActions(PluginManager pm, Func<StaticWindSettings> ws)
        {
            pm.AddAction<ShakeItWindPlugin>("StaticWind.MuteToggle", false,
                (p, s) => ws().IsEnabled = false,
                (p, s) => ws().IsEnabled = true,
                (p, s) => ws().IsEnabled = !ws().IsEnabled);
            pm.AddAction<ShakeItWindPlugin>("StaticWind.IncreaseGain", (p, s) => ws().IncreaseGain());
            pm.AddAction<ShakeItWindPlugin>("StaticWind.DecreaseGain", (p, s) => ws().DecreaseGain());
        }

        /// <summary>
        /// Unlike Profile and OutputStatus, this has no JsonIgnore, so it is serialized with the
        /// settings.
        /// </summary>
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive == value) return;
                isActive = value;
                this.NotifyPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Set by WindProfile and not serialized, so JSON copies must be relinked.
        /// </summary>
        [JsonIgnore]
        public WindProfile Profile
        {
            get => profile;
            internal set
            {
                if (Equals(profile, value)) return;
                profile = value;
                this.NotifyPropertyChanged(nameof(Profile));
            }
        }

        [JsonIgnore]
        public OutputStatus OutputStatus { get; } = new OutputStatus();

        public void Update(GameData data, CorrectionSettings correctionSettings)
        {
            // Built locally and copied to OutputStatus in the finally block, even if the spline
            // throws.
            var os = new OutputStatusResult();

            try
            {
                if (IsEnabled)
                {
                    // Channels that are switched off get 0 rather than keeping an earlier value.
                    os.Left = UseLeftChannel ? Gain : 0;
                    os.Right = UseRightChannel ? Gain : 0;
                    os.Center = UseCenterChannel ? Gain : 0;

                    // Zeroed channels also pass through the curve, so their output is whatever the
                    // curve returns for 0.
                    if (correctionSettings.UseCorrectionCurve && correctionSettings.ApplyToStaticWind)
                    {
                        os.Center = (correctionSettings.SplineFilter.GetOutput(os.Center / 100)) * 100;
                        os.Left = (correctionSettings.SplineFilter.GetOutput(os.Left / 100)) * 100;
                        os.Right = (correctionSettings.SplineFilter.GetOutput(os.Right / 100)) * 100;
                    }

                }
                else
                {
                    // When the mode is disabled, every channel is 0 and the correction curve is
                    // skipped.
                    os.Left = 0;
                    os.Right = 0;
                    os.Center = 0;
                }


            }
            finally
            {
                OutputStatus.CopyFromAndTruncate(os);
            }

        }


        public void IncreaseGain()
        {
            // Steps by the profile's IncrementSteps and clamps to 0–100, so 95 plus a step of 10
            // gives 100.
            Gain = MathExtensions.Clamp(Gain + Profile.Settings.IncrementSteps, 0, 100);
            this.ShowGainMessage();
        }

        public void DecreaseGain()
        {
            // With a step of 10, 5 drops to 0 rather than −5.
            Gain = MathExtensions.Clamp(Gain - Profile.Settings.IncrementSteps, 0, 100);
            this.ShowGainMessage();
        }

        public double GetGain()
        {
            return Gain;
        }

        public PluginMessage GetMessage()
        {
            // Read from the owning profile's settings, so Profile must be set.
            return Profile.Settings.StaticWindMessage;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
