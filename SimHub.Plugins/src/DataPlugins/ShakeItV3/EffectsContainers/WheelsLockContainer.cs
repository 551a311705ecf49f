using System.Collections.Generic;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Enums;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Localized wheel lock feedback: the wheel slip effects run in lock mode, their threshold set
    /// by LockSensibility (0 to 100).
    /// </summary>
    [ShakeItContainerMetadata(12, "Wheels lock", "Provide localized wheel lock feedback", "Slip and lock", OutputMode.Any, false, DeviceTarget.Generic, DeviceTarget.None)]
    public class WheelsLockContainer : EffectsContainerBase<ToneOutput>, IWheelsSlipContainer
    {
        /// <summary>
        /// The gamma starts at 1.0.
        /// </summary>
        private GammaFilter filter = new GammaFilter() { GammaValue = 1.0 };
        private double lockSensibility = 50;

        [JsonIgnore]
        public EffectBase FrontLeft { get; } = new WheelSlipEffect("Front left", FFBPlacement.Wheel1Vibration);

        [JsonIgnore]
        public EffectBase FrontRight { get; } = new WheelSlipEffect("Front right", FFBPlacement.Wheel2Vibration);

        [JsonIgnore]
        public EffectBase RearLeft { get; } = new WheelSlipEffect("Rear left", FFBPlacement.Wheel3Vibration);

        [JsonIgnore]
        public EffectBase RearRight { get; } = new WheelSlipEffect("Rear right", FFBPlacement.Wheel4Vibration);

        /// <summary>
        /// Always true, so the shared slip effects run in lock mode for this container.
        /// </summary>
        [JsonIgnore]
        public bool IsLock => true;

        /// <summary>
        /// The legacy iRacing algorithm is never used by this container.
        /// </summary>
        [JsonIgnore]
        public bool UseLegacyIracingAlgorythm => false;

        /// <summary>
        /// Threshold of the lock effects, 50 by default within 0 to 100.
        /// </summary>
        public double LockSensibility
        {
            get => lockSensibility;
            set
            {
                if (lockSensibility == value)
                    return;
                lockSensibility = value;
                OnPropertyChanged(nameof(LockSensibility));
            }
        }

        /// <summary>
        /// Locking needs no pedal filter: the lock algorithms read the brake themselves.
        /// </summary>
        public bool IsAllowed(GameData data, FeedbackCapabilities caps) => true;

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                // Order is front left, front right, rear left, rear right, matching the Wheel1 to
                // Wheel4 vibration placements.
                yield return FrontLeft;
                yield return FrontRight;
                yield return RearLeft;
                yield return RearRight;
            }
        }

        public override FilterBase Filter => filter;

        public override void SetAudioDefaults(ToneOutput output)
        {
            // New audio outputs start with high frequency off and a frequency of 40.
            output.UseHighFrequency = false;
            output.Frequency = 40;
        }

        protected override UserControl GetEditControl()
        {
            // Uses the same editor as the wheel slip container.
            return new SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects.WheelsSlip { DataContext = this };
        }
    }
}
