/*
 * Turns live car speed into left, right and center fan percentages in OutputStatus, and holds the
 * settings for that curve. Update runs every frame. It learns the car's top speed, picks the speed
 * that stands for full gain, and places speed between MinGain and MaxGain. It can then keep a
 * floor while the engine runs, split left from right by yaw rate, and scale every channel down by
 * the draft estimate. OutputStatus, the learned speeds and the Profile back-reference are marked
 * JsonIgnore and are not saved. IncreaseGain and DecreaseGain read their step from Profile, so
 * Profile must be set before they are called.
 */
using System;
using System.ComponentModel;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.ProfilesCommon.Annotations;
using SimHub.Plugins.UI;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    /// <summary>
    /// Every setter returns early when the value is unchanged, so PropertyChanged fires only on a
    /// real change.
    /// </summary>
    public class DynamicWindSettings<TOutput> : IWindSettings, IWindActivation, INotifyPropertyChanged
        where TOutput : IWindOutput, new()
    {
        public double Gamma
        {
            get => gamma;
            set
            {
                if (gamma == value) return;
                gamma = value;
                OnPropertyChanged(PropertyNames.Gamma);
            }
        }

        public double MaxGain
        {
            get => maxGain;
            set
            {
                if (maxGain == value) return;
                maxGain = value;
                OnPropertyChanged(PropertyNames.MaxGain);
            }
        }

        private double minGain;

        public double MinGain
        {
            get => minGain;
            set
            {
                if (minGain == value) return;
                minGain = value;
                OnPropertyChanged(PropertyNames.MinGain);
            }
        }

        private bool cockpitMode = false;
        public bool CockpitMode
        {
            get => cockpitMode;
            set
            {
                if (cockpitMode == value) return;
                cockpitMode = value;
                OnPropertyChanged(PropertyNames.CockpitMode);
            }
        }

        public bool UseCurving
        {
            get => useCurving;
            set
            {
                if (useCurving == value) return;
                useCurving = value;
                OnPropertyChanged(PropertyNames.UseCurving);
            }
        }

        public int Curvature
        {
            get => curvature;
            set
            {
                if (curvature == value) return;
                curvature = value;
                OnPropertyChanged(PropertyNames.Curvature);
            }
        }

        public double GammaFactor
        {
            get => gammaFactor;
            set
            {
                if (gammaFactor == value) return;
                gammaFactor = value;
                OnPropertyChanged(PropertyNames.GammaFactor);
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

        public double MaximumSpeed
        {
            get => maximumSpeed;
            set
            {
                if (maximumSpeed == value) return;
                maximumSpeed = value;
                OnPropertyChanged(PropertyNames.MaximumSpeed);
            }
        }

        public MaximumSpeedMode MaximumSpeedMode
        {
            get => maximumSpeedMode;
            set
            {
                if (maximumSpeedMode == value) return;
                maximumSpeedMode = value;
                OnPropertyChanged(PropertyNames.MaximumSpeedMode);
            }
        }

        /// <summary>
        /// Read only when MaximumSpeedMode is Manual; it then replaces both the configured and the
        /// learned maximum.
        /// </summary>
        double manualMaximumSpeed = 200;
        public double ManualMaximumSpeed
        {
            get => manualMaximumSpeed;
            set
            {
                if (manualMaximumSpeed == value) return;
                manualMaximumSpeed = value;
                OnPropertyChanged(PropertyNames.ManualMaximumSpeed);
            }
        }

        bool isDraftEffectEnabled = true;
        public bool IsDraftEffectEnabled
        {
            get => isDraftEffectEnabled;
            set
            {
                if (isDraftEffectEnabled == value) return;
                isDraftEffectEnabled = value;
                OnPropertyChanged(PropertyNames.IsDraftEffectEnabled);
            }
        }

        /// <summary>
        /// Percent of the draft estimate taken off the output in Update: at 50, a DraftEstimate of
        /// 1 halves every channel.
        /// </summary>
        double draftEffect = 50;
        public double DraftEffect
        {
            get => draftEffect;
            set
            {
                if (draftEffect == value) return;
                draftEffect = value;
                OnPropertyChanged(PropertyNames.DraftEffect);
            }
        }

        public void IncreaseGain()
        {
            // The lower bound MinGain + 1 keeps MaxGain above MinGain: with MinGain 30, a step of
            // 10 takes 95 to 100, and DecreaseGain takes 35 to 31, not 25.
            MaxGain = (MaxGain + Profile.Settings.IncrementSteps).Clamp(MinGain + 1, 100);
            this.ShowGainMessage();
        }

        public void DecreaseGain()
        {
            MaxGain = (MaxGain - Profile.Settings.IncrementSteps).Clamp(MinGain + 1, 100);
            this.ShowGainMessage();
        }

        private double gamma = 1;

        [JsonIgnore]
        public OutputStatus OutputStatus { get; } = new OutputStatus();

        private bool useCurving = true;
        private int curvature = 50;
        private double gammaFactor = 10;
        private bool isEnabled = true;
        private GammaCurve GammaCurve = new GammaCurve();

        /// <summary>
        /// Clears the learned top speed, so the next car learns its maximum from zero again.
        /// </summary>
        public void ResetData()
        {
            CurrentCarMaxSpeed = 0;
        }

        double maxGain = 100;
        private double maximumSpeed = 200;
        /// <summary>
        /// Learned peak speed, raised only inside Update and cleared by ResetData.
        /// </summary>
        [JsonIgnore]
        public double CurrentCarMaxSpeed
        {
            get => currentCarMaxSpeed;
            private set
            {
                if (currentCarMaxSpeed == value) return;
                currentCarMaxSpeed = value;
                OnPropertyChanged(PropertyNames.CurrentCarMaxSpeed);
            }
        }
        /// <summary>
        /// Speed that maps to full gain on the last Update, exposed so the chosen ceiling can be
        /// shown.
        /// </summary>
        [JsonIgnore]
        public double UsedMaxSpeed
        {
            get => usedMaxSpeed;
            private set
            {
                if (usedMaxSpeed == value) return;
                usedMaxSpeed = value;
                OnPropertyChanged(PropertyNames.UsedMaxSpeed);
            }
        }

        private double currentCarMaxSpeed;
        private MaximumSpeedMode maximumSpeedMode;
        private double usedMaxSpeed;

        public void Update(GameData data)
        {
            // With no running game, no previous frame or the effect disabled, outputs are reset
            // and no speed is learned.
            if (data?.GameRunning != true || data.OldData == null || IsEnabled == false)
            {
                OutputStatus.Reset();
                return;
            }

            // GroundSpeed is preferred whenever FeedbackData exists; SpeedKmh is the fallback.
            var carSpeed = data.NewData?.FeedbackData?.GroundSpeed ?? data.NewData.SpeedKmh;
            if (carSpeed > CurrentCarMaxSpeed)
            {
                // The learned maximum climbs at most 2 per update: at 100 with the car doing 150
                // it becomes 102, and at 149 with the car at 150 it becomes 150.
                CurrentCarMaxSpeed = Math.Min(CurrentCarMaxSpeed + 2, Math.Max(carSpeed, CurrentCarMaxSpeed));
            }

            // The learned speed can only raise the ceiling above MaximumSpeed: configured 200 with
            // 260 learned gives 260. Manual mode ignores both.
            var max = Math.Max(MaximumSpeed, CurrentCarMaxSpeed);
            if (MaximumSpeedMode == MaximumSpeedMode.Manual)
            {
                max = ManualMaximumSpeed;
            }

            UsedMaxSpeed = max;
            double relativePoweroutput;

            // Below 2 the output is zero even when MinGain is above zero, so a standing car gives
            // no wind unless cockpit mode adds its floor.
            if (carSpeed < 2)
            {
                relativePoweroutput = 0;
            }
            else
            {
                // Abs counts reverse speed as well. Offset places the speed within 0..max, and Map
                // moves that 0..1 range onto MinGain..MaxGain as fractions.
                relativePoweroutput = MathExtensions.Offset(0, max, Math.Abs(carSpeed), true);
                relativePoweroutput = relativePoweroutput.Map(0, 1, MinGain / 100.0, MaxGain / 100.0, true);
            }

            if (CockpitMode)
            {
                // In cockpit mode a running or ignited engine keeps at least MinGain, even below
                // the 2 speed cutoff.
                if (data.NewData.EngineIgnitionOn > 0 || data.NewData.EngineStarted > 0)
                {
                    relativePoweroutput = Math.Max(relativePoweroutput, MinGain / 100.0);
                }                
            }
                      
            // From here on, values are percentages, as the curving and draft steps expect.
            relativePoweroutput *= 100.0;
            OutputStatus.Center = relativePoweroutput;

            if (UseCurving)
            {
                // Right gets the negated yaw rate and Left the plain one, so a turn raises one
                // side and lowers the other.
                OutputStatus.Right = GetPoitionnalValue(relativePoweroutput,
                    (data.NewData.FeedbackData?.OrientationYawChangePerSecond ?? 0) * -1);
                OutputStatus.Left = GetPoitionnalValue(relativePoweroutput,
                    (data.NewData.FeedbackData?.OrientationYawChangePerSecond ?? 0) * 1);                
            }
            else
            {
                OutputStatus.Right = OutputStatus.Center;
                OutputStatus.Left = OutputStatus.Center;
            }

            if (IsDraftEffectEnabled)
            {
                // Example: DraftEffect 50 and DraftEstimate 0.4 give 1 - 0.5 × 0.4 = 0.8. All
                // three channels are scaled after curving, so the left/right split keeps its
                // ratio.
                double draftFactor = 1.0 - ((DraftEffect / 100.0) * (data.NewData.DraftEstimate));
               
                OutputStatus.Center *= draftFactor;
                OutputStatus.Left *= draftFactor;
                OutputStatus.Right *= draftFactor;
            }
        }

        /// <summary>
        /// Scales a channel by the yaw rate. Yaw is placed within a symmetric window of ±(101 -
        /// Curvature), and that position is turned into a modifier from -1 to 1.
        /// </summary>
        private double GetPoitionnalValue(double currentValue, double yawchange)
        {
            // Works out to 101 - Curvature: Curvature 50 gives a ±51 window and 100 gives ±1, so
            // higher curvature needs less yaw to reach the limit.
            var x = (((101 - Curvature) / 100d) * 100);
            var modifier = MathExtensions.Offset(-1 * x, (101 - Curvature) / 100d * 100, yawchange, true) * 2 - 1;
            // The value becomes value × (1 - modifier): a modifier of 0 keeps it, 1 gives 0, and
            // -1 doubles it.
            currentValue -= currentValue * (modifier);

            return currentValue;
        }

        /// <summary>
        /// Reports MaxGain, the top of the range that IncreaseGain and DecreaseGain change.
        /// </summary>
        public double GetGain()
        {
            return MaxGain;
        }

        public PluginMessage GetMessage()
        {
            return Profile.Settings.DynamicWindMessage;
        }

        [JsonIgnore]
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

        private bool isActive = false;

        /// <summary>
        /// Not saved, so any copy or load has to set it again; WindProfile does so in its
        /// constructor and in CopyProfilePropertiesFrom.
        /// </summary>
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

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
