using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System.Linq;
using TaltaZa.Extensions;


namespace SimHub.Plugins.DataPlugins.ShakeItV3.Effects
{
    /// <summary>
    /// RPM effect
    /// </summary>
    public class RPMEffect : EffectBase, IBankEffect
    {
        /// <summary>
        /// Stored once at construction, so AllowTestMode cannot change later.
        /// </summary>
        private readonly bool disableTestMode;

        private double currentRpm;
        private double globalAccelerationG;
        private double maxRPM;
        private double currentThrottle;
        private double currentClutch;
        private bool isNeutral;

        /// <summary>
        /// Gets a value indicating whether this <see cref="EffectBase" /> allows the test mode.
        /// </summary>
        public override bool AllowTestMode => !disableTestMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="Effect" /> class.
        /// </summary>
        /// <param name="name">The friendly name of the effect.</param>
        /// <param name="location">The location.</param>
        public RPMEffect(string name, FFBPlacement location, bool disableTestMode = false) : base(name, location)
        {
            this.disableTestMode = disableTestMode;
        }

        /// <summary>
        /// Gets the current RPM.
        /// </summary>
        public double CurrentRpm
        {
            get => currentRpm;
            // Each setter raises a change event only when the value really differs, so the
            // per-frame updates below stay quiet while telemetry holds still.
            private set
            {
                if (currentRpm == value)
                    return;

                currentRpm = value;
                NotifyPropertyChanged(nameof(CurrentRpm));
            }
        }

        /// <summary>
        /// Gets the global acceleration in G.
        /// </summary>
        public double GlobalAccelerationG
        {
            get => globalAccelerationG;
            private set
            {
                if (globalAccelerationG == value)
                    return;

                globalAccelerationG = value;
                NotifyPropertyChanged(nameof(GlobalAccelerationG));
            }
        }

        /// <summary>
        /// Gets the max RPM.
        /// </summary>
        public double MaxRPM
        {
            get => maxRPM;
            private set
            {
                if (maxRPM == value)
                    return;

                maxRPM = value;
                NotifyPropertyChanged(nameof(MaxRPM));
            }
        }

        /// <summary>
        /// Gets the current throttle (0 to 1).
        /// </summary>
        public double CurrentThrottle
        {
            get => currentThrottle;
            private set
            {
                if (currentThrottle == value)
                    return;

                currentThrottle = value;
                NotifyPropertyChanged(nameof(CurrentThrottle));
            }
        }

        /// <summary>
        /// Gets the current clutch (0 to 1).
        /// </summary>
        public double CurrentClutch
        {
            get => currentClutch;
            private set
            {
                if (currentClutch == value)
                    return;

                currentClutch = value;
                NotifyPropertyChanged(nameof(CurrentClutch));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the gearbox is in neutral.
        /// </summary>
        public bool IsNeutral
        {
            get => isNeutral;
            private set
            {
                if (isNeutral == value)
                    return;

                isNeutral = value;
                NotifyPropertyChanged(nameof(IsNeutral));
            }
        }

        /// <summary>
        /// Gets if the effect is supported on the current game.
        /// </summary>
        /// <param name="caps">The feedback capabilities of the game.</param>
        /// <returns></returns>
        public override bool GetIsSupportedOnCurrentGame(FeedbackCapabilities caps) => caps.RPM;

        /// <summary>
        /// Gets the effect value from the specified deltas.
        /// </summary>
        /// <param name="data">The current game data.</param>
        /// <param name="calibratedFeedback">The calibrated feedback data.</param>
        /// <param name="effectsContainerBase">The effects container base.</param>
        public override double GetEffectValue(GameData data, CalibratedFeedbackData calibratedFeedback, EffectsContainerBase effectsContainerBase)
        {
            // check conditions
            if (data?.GameRunning == true && data?.OldData is not null && calibratedFeedback != null)
            {
                //Calibrate rpm effect
                CurrentRpm = data.NewData.Rpms;
                // These bound properties are refreshed on every frame that passes the checks; on
                // stopped frames they keep their last values.
                GlobalAccelerationG = data.NewData.GlobalAccelerationG;
                // Throttle and clutch arrive as 0..100 and are stored as 0..1, so 45 becomes 0.45.
                CurrentThrottle = data.NewData.Throttle / 100;
                CurrentClutch = data.NewData.Clutch / 100;
                MaxRPM = data.NewData.MaxRpm;
                IsNeutral = data.NewData.Gear == "N";
                // The strength comes from the calibrated RPM percent; the raw values above are
                // only exposed to listeners.
                return calibratedFeedback.Data.RPMPercent;
            }
            return 0;
        }

        /// <summary>
        /// Gets the sound bank event name.
        /// </summary>
        public string GetEventName() => "event:/Vehicles/Car Engine 2";
    }
}
