/*
 * Computes the speed-driven wind output for the centre, left and right channels and holds the
 * settings that shape it. Update takes a game data sample and learns the car's top speed. It turns
 * the current speed into a gain between MinGain and MaxGain, splits that gain left and right by
 * yaw rate, and scales it for drafting and an optional correction curve. Idle channels then take
 * the static wind gain, and everything is copied into OutputStatus. The learned top speed carries
 * across calls until ResetData, and every settable property raises PropertyChanged only when its
 * value actually changes.
 */
using System;
using System.ComponentModel;
using GameReaderCommon;
using Newtonsoft.Json;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    public class DynamicWindSettings : IWindSettings, IWindActivation, INotifyPropertyChanged
    {
        public double Gamma
        {
            get => gamma;
            set
            {
                // Equal values return early so a no-op assignment fires no PropertyChanged; every
                // setter in this class uses the same guard.
                if (gamma == value) return;
                gamma = value;
                this.NotifyPropertyChanged(nameof(Gamma));
            }
        }

        public double MaxGain
        {
            get => maxGain;
            set
            {
                if (maxGain == value) return;
                maxGain = value;
                this.NotifyPropertyChanged(nameof(MaxGain));
            }
        }

        public double MinGain
        {
            get => minGain;
            set
            {
                if (minGain == value) return;
                minGain = value;
                this.NotifyPropertyChanged(nameof(MinGain));
            }
        }

        public bool CockpitMode
        {
            get => cockpitMode;
            set
            {
                if (cockpitMode == value) return;
                cockpitMode = value;
                this.NotifyPropertyChanged(nameof(CockpitMode));
            }
        }

        public bool UseCurving
        {
            get => useCurving;
            set
            {
                if (useCurving == value) return;
                useCurving = value;
                this.NotifyPropertyChanged(nameof(UseCurving));
            }
        }

        public int Curvature
        {
            get => curvature;
            set
            {
                if (curvature == value) return;
                curvature = value;
                this.NotifyPropertyChanged(nameof(Curvature));
            }
        }

        public double GammaFactor
        {
            get => gammaFactor;
            set
            {
                if (gammaFactor == value) return;
                gammaFactor = value;
                this.NotifyPropertyChanged(nameof(GammaFactor));
            }
        }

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

        public double MaximumSpeed
        {
            get => maximumSpeed;
            set
            {
                if (maximumSpeed == value) return;
                maximumSpeed = value;
                this.NotifyPropertyChanged(nameof(MaximumSpeed));
            }
        }

        public MaximumSpeedMode MaximumSpeedMode
        {
            get => maximumSpeedMode;
            set
            {
                if (maximumSpeedMode == value) return;
                maximumSpeedMode = value;
                this.NotifyPropertyChanged(nameof(MaximumSpeedMode));
            }
        }

        public double ManualMaximumSpeed
        {
            get => manualMaximumSpeed;
            set
            {
                if (manualMaximumSpeed == value) return;
                manualMaximumSpeed = value;
                this.NotifyPropertyChanged(nameof(ManualMaximumSpeed));
            }
        }

        public bool IsDraftEffectEnabled
        {
            get => isDraftEffectEnabled;
            set
            {
                if (isDraftEffectEnabled == value) return;
                isDraftEffectEnabled = value;
                this.NotifyPropertyChanged(nameof(IsDraftEffectEnabled));
            }
        }

        public double DraftEffect
        {
            get => draftEffect;
            set
            {
                if (draftEffect == value) return;
                draftEffect = value;
                this.NotifyPropertyChanged(nameof(DraftEffect));
            }
        }

        public void IncreaseGain()
        {
            // Keeps MaxGain between MinGain + 1 and 100, so it always stays above MinGain; for
            // example, 95 plus a step of 10 becomes 100. Profile must be set, since the step size
            // comes from its settings.
            MaxGain = MathExtensions.Clamp(MaxGain + Profile.Settings.IncrementSteps, MinGain + 1,
                100);
            this.ShowGainMessage();
        }

        public void DecreaseGain()
        {
            // With MinGain 40, a MaxGain of 45 lowered by a step of 10 stops at 41 rather than 35.
            MaxGain = MathExtensions.Clamp(MaxGain - Profile.Settings.IncrementSteps, MinGain + 1,
                100);
            this.ShowGainMessage();
        }

        public void ResetData()
        {
            // Forgets the learned top speed, so Update ramps it up again from zero.
            CurrentCarMaxSpeed = 0;
        }

        /// <summary>
        /// Learned top speed, not saved; Update raises it by at most 2 per call, and only ResetData
        /// lowers it.
        /// </summary>
        [JsonIgnore]
        public double CurrentCarMaxSpeed
        {
            get => currentCarMaxSpeed;
            private set
            {
                if (currentCarMaxSpeed == value) return;
                currentCarMaxSpeed = value;
                this.NotifyPropertyChanged(nameof(CurrentCarMaxSpeed));
            }
        }

        /// <summary>
        /// Full-scale speed chosen by the latest Update; not saved.
        /// </summary>
        [JsonIgnore]
        public double UsedMaxSpeed
        {
            get => usedMaxSpeed;
            private set
            {
                if (usedMaxSpeed == value) return;
                usedMaxSpeed = value;
                this.NotifyPropertyChanged(nameof(UsedMaxSpeed));
            }
        }

        private double gamma = 1;
        private double maxGain = 100;
        private double minGain;
        private bool cockpitMode;
        private bool useCurving = true;
        private int curvature = 50;
        private double gammaFactor = 10;
        private bool isEnabled = true;
        private double maximumSpeed = 200.0;
        private MaximumSpeedMode maximumSpeedMode;
        private double currentCarMaxSpeed;
        private double usedMaxSpeed;
        private double manualMaximumSpeed = 200;
        private bool isDraftEffectEnabled = true;
        private double draftEffect = 50;
        private bool isActive;
        private WindProfile profile;
        private StaticWindSettings staticWindSettings;

        [JsonIgnore]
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
        /// Back-link to the owning profile, set by WindProfile and not serialized; the gain steps
        /// and GetMessage read its Settings.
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

        /// <summary>
        /// Update copies into this one instance rather than replacing it.
        /// </summary>
        [JsonIgnore]
        public OutputStatus OutputStatus { get; } = new OutputStatus();

        /// <summary>
        /// Supplies the gain for idle channels in Update; WindProfile links it, and it is not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public StaticWindSettings StaticWindSettings
        {
            get => staticWindSettings;
            internal set
            {
                if (Equals(staticWindSettings, value)) return;
                staticWindSettings = value;
                this.NotifyPropertyChanged(nameof(StaticWindSettings));
            }
        }


        public void Update(GameData data, CorrectionSettings correctionSettings)
        {
            // Results are built in this local and copied to OutputStatus only in the finally
            // block, so partial values from an exception are copied along with the idle overrides.
            var os = new OutputStatusResult();
            try
            {
                // Wind is computed only for a running game with a previous sample while this mode
                // is enabled. Otherwise OutputStatus is reset, and the finally block then copies
                // this fresh local result over it.
                if (data?.GameRunning == true && data.OldData != null && IsEnabled)
                {
                    // Ground speed from the feedback data is used when present; otherwise the
                    // reported speed is used.
                    var speedKmh = data.NewData?.FeedbackData?.GroundSpeed ?? data.NewData.SpeedKmh;

                    // Climbs by at most 2 per call toward the current speed: at 100 learned and
                    // 150 current it becomes 102, and at 100 and 101 it becomes 101.
                    if (speedKmh > CurrentCarMaxSpeed)
                    {
                        CurrentCarMaxSpeed = Math.Min(CurrentCarMaxSpeed + 2,
                            Math.Max(speedKmh, CurrentCarMaxSpeed));
                    }

                    // Full scale is MaximumSpeed unless the car has been seen going faster, for
                    // example 200 configured and 230 learned gives 230; Manual mode ignores both.
                    var newSpeed = Math.Max(MaximumSpeed, CurrentCarMaxSpeed);

                    if (MaximumSpeedMode == MaximumSpeedMode.Manual)
                    {
                        newSpeed = ManualMaximumSpeed;
                    }

                    UsedMaxSpeed = newSpeed;

                    //time to move the wind
                    var delta = 0D;


                    // Below 2 km/h the wind is off, so MinGain does not blow while parked unless
                    // cockpit mode raises it below.
                    if (speedKmh < 2)
                    {
                        delta = 0;
                    }
                    else
                    {
                        // Offset places |speed| within 0..newSpeed, and Map moves that 0–1 result
                        // onto MinGain/100..MaxGain/100; with MinGain 20 and MaxGain 80, the
                        // bottom of the range gives 0.2 and the top gives 0.8.
                        delta = MathExtensions.Offset(0, newSpeed, Math.Abs(speedKmh), true);


                        delta = delta.Map(0, 1, MinGain / 100, MaxGain / 100, true);
                    }

                    // In cockpit mode, an ignited or running engine keeps at least MinGain, even
                    // under 2 km/h.
                    if (CockpitMode)
                    {
                        if (data.NewData.EngineIgnitionOn > 0 || data.NewData.EngineStarted > 0)
                        {
                            delta = Math.Max(delta, MinGain / 100);
                        }
                    }

                    // From here on, values are percentages, so 0.5 becomes 50.
                    delta = delta * 100;
                    os.Center = delta;

                    //present the result
                    if (UseCurving && data.NewData.FeedbackData != null)
                    {
                        // Yaw rate goes in with opposite signs for the two sides, so a turn lowers
                        // one side and raises the other by the same fraction; with curving off or
                        // no feedback data, both sides copy the centre.
                        os.Right = GetPoitionnalValue(delta, data.NewData.FeedbackData.OrientationYawChangePerSecond * -1);
                        os.Left = GetPoitionnalValue(delta, data.NewData.FeedbackData.OrientationYawChangePerSecond * 1);
                    }
                    else
                    {
                        os.Right = os.Center;
                        os.Left = os.Center;
                    }

                    if (IsDraftEffectEnabled)
                    {
                        // Cuts all three channels by DraftEffect percent of the draft estimate:
                        // DraftEffect 50 with an estimate of 0.4 gives a factor of 0.8, so 50
                        // becomes 40.
                        var draftFactor = (1 - (DraftEffect / 100) * data.NewData.DraftEstimate);
                        os.Center = os.Center * draftFactor;
                        os.Left = os.Left * draftFactor;
                        os.Right = os.Right * draftFactor;
                    }

                    if (correctionSettings.UseCorrectionCurve && correctionSettings.ApplyToDynamicWind)
                    {
                        // The spline works on fractions, so each value is divided by 100 before
                        // the curve and multiplied back after it.
                        os.Center = (correctionSettings.SplineFilter.GetOutput(os.Center / 100)) * 100;
                        os.Left = (correctionSettings.SplineFilter.GetOutput(os.Left / 100)) * 100;
                        os.Right = (correctionSettings.SplineFilter.GetOutput(os.Right / 100)) * 100;
                    }

                    // Returning here still runs the finally block, which applies the idle
                    // overrides and publishes the result.
                    return;
                }

                //Clear it all
                OutputStatus.Reset();
            }
            finally
            {
                //idle
                if (correctionSettings.UseCorrectionCurve && correctionSettings.ApplyToStaticWind)
                {
                    // Each channel marked idle is overwritten with the static wind gain, whether
                    // or not the game branch ran, and the curve follows ApplyToStaticWind to match
                    // static wind. Dividing by 100d turns an integer 50 into 0.5 rather than 0.
                    if (UseIdleLeft)
                    {
                        os.Left = correctionSettings.SplineFilter.GetOutput(StaticWindSettings.Gain / 100d) * 100;
                    }

                    if (UseIdleRight)
                    {
                        os.Right = correctionSettings.SplineFilter.GetOutput(StaticWindSettings.Gain / 100d) * 100;
                    }

                    if (UseIdleCenter)
                    {
                        os.Center = correctionSettings.SplineFilter.GetOutput(StaticWindSettings.Gain / 100d) * 100;
                    }
                }
                else
                {
                    if (UseIdleLeft)
                    {
                        // Without the static curve, the integer gain is used directly as a
                        // percentage.
                        os.Left = StaticWindSettings.Gain;
                    }

                    if (UseIdleRight)
                    {
                        os.Right = StaticWindSettings.Gain;
                    }

                    if (UseIdleCenter)
                    {
                        os.Center = StaticWindSettings.Gain;
                    }
                }

                // The finally block reaches this copy whether the try block returned, fell through
                // to the reset or threw.
                OutputStatus.CopyFromAndTruncate(os);
            }
        }


        /// <summary>
        /// Each idle flag also notifies HasIdle, because HasIdle is derived from all three flags.
        /// </summary>
        public bool UseIdleCenter
        {
            get => useIdleCenter;
            set
            {
                if (useIdleCenter == value) return;
                useIdleCenter = value;
                this.NotifyPropertyChanged(nameof(HasIdle));
                this.NotifyPropertyChanged(nameof(UseIdleCenter));
            }
        }

        public bool UseIdleLeft
        {
            get => useIdleLeft;
            set
            {
                if (useIdleLeft == value) return;
                useIdleLeft = value;
                this.NotifyPropertyChanged(nameof(HasIdle));
                this.NotifyPropertyChanged(nameof(UseIdleLeft));
            }
        }

        public bool UseIdleRight
        {
            get => useIdleRight;
            set
            {
                if (useIdleRight == value) return;
                useIdleRight = value;
                this.NotifyPropertyChanged(nameof(HasIdle));
                this.NotifyPropertyChanged(nameof(UseIdleRight));
            }
        }

        private bool useIdleCenter = false;
        private bool useIdleLeft = false;
        private bool useIdleRight = false;

        [JsonIgnore]
        public bool HasIdle => UseIdleCenter || UseIdleLeft || UseIdleRight;

        /// <summary>
        /// Turns yaw rate into a per-side scale. The yaw range is ±(101 − Curvature), so Curvature
        /// 50 gives ±51 and Curvature 100 gives ±1, and higher curvature reaches full effect with
        /// less yaw. The position within that range is stretched to −1..1 and the value is
        /// multiplied by 1 − effect, so an effect of 0.5 turns 60 into 30 and an effect of −0.5
        /// turns it into 90.
        /// </summary>
        private double GetPoitionnalValue(double currentValue, double yawchange)
        {
            //get the effect between -1 and 1
            var effect =
                MathExtensions.Offset(-1 * (101 - Curvature) / 100d * 100d, (101 - Curvature) / 100d * 100d, yawchange, true) * 2 -
                1;
            //reduce the gain on one side by the effect
            currentValue -= currentValue * effect;

            return currentValue;
        }


        /// <summary>
        /// Reports MaxGain, the value the gain steps change, as this mode's gain.
        /// </summary>
        public double GetGain()
        {
            return MaxGain;
        }

        /// <summary>
        /// The message comes from the owning profile's settings, so Profile must be set.
        /// </summary>
        public PluginMessage GetMessage()
        {
            return Profile.Settings.DynamicWindMessage;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
