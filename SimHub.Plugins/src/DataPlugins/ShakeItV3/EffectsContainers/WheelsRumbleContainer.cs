/*
 * Defines the generic-output road rumble container with four per-wheel rumble effects and their
 * tuning settings. The settings are max speed, ramp-down delay and target, a ramp-down switch and
 * localization, and each notifies listeners only on a real change. The base class takes the
 * effects from AvailableEffects and the gamma filter from Filter, and it calls SetAudioDefaults to
 * preset a ToneOutput. The metadata targets Generic audio output with Interhaptics as the
 * Interhaptics type.
 */
namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;

    using GameReaderCommon.Enums;

    using Newtonsoft.Json;

    using SimHub.Plugins.DataPlugins.ShakeItV3.Effects;
    using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers.Attributes;
    using SimHub.Plugins.DataPlugins.ShakeItV3.Filters;
    using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs.Audio;
    using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects;

    [ShakeItContainerMetadata(
        order: 1,
        name: "Road rumble (Rumble strips, grass ...)",
        description: "Provides localized rumble for rumble strips, grass ...",
        grouping: "Road",
        outputMode: OutputMode.Any,
        isVisualizerEffect: false,
        audioOutputType: DeviceTarget.Generic,
        interhapticsType: DeviceTarget.Interhaptics)]
    public class WheelsRumbleContainer : EffectsContainerBase<ToneOutput>, IWheelsRumbleContainer
    {
        /// <summary>
        /// A new Guid is made for each instance and left out of JSON, so a reloaded container gets
        /// a different key.
        /// </summary>
        [JsonIgnore]
        public Guid GrassSyncKey { get; } = Guid.NewGuid();

        /// <summary>
        /// A single GammaFilter instance is created with the container and handed out by Filter
        /// each time.
        /// </summary>
        private GammaFilter filter = new GammaFilter();

        /// <summary>
        /// JsonIgnore keeps the effect instances out of saved settings. Front wheels use Left and
        /// Right placements, rear wheels LowLeft and LowRight.
        /// </summary>
        [JsonIgnore]
        public EffectBase FrontLeft { get; } = new WheelsRumbleEffect("Front left", FFBPlacement.Left);

        [JsonIgnore]
        public EffectBase FrontRight { get; } = new WheelsRumbleEffect("Front right", FFBPlacement.Right);

        [JsonIgnore]
        public EffectBase RearLeft { get; } = new WheelsRumbleEffect("Rear left", FFBPlacement.LowLeft);

        [JsonIgnore]
        public EffectBase RearRight { get; } = new WheelsRumbleEffect("Rear right", FFBPlacement.LowRight);

        /// <summary>
        /// These are the values before LoadDefaultSettings: ramp-down off and localization at 100.
        /// </summary>
        private double maxEffectSpeed = 80;

        private double rampDownDelay = 1000;

        private double rampDownTo = 25;

        private bool useVibrationRampDown;

        private double localization = 100;

        public WheelsRumbleContainer()
        {
            // Every new instance starts with a gain of 90.
            Gain = 90;
        }

        public override void SetDefaults(OutputMode mode)
        {
            base.SetDefaults(mode);
        }

        public override void LoadDefaultSettings()
        {
            // Turns ramp-down on and sets localization to 50, then lets the base class apply its
            // own defaults.
            UseVibrationRampDown = true;
            Localization = 50;
            base.LoadDefaultSettings();
        }

        public double MaxEffectSpeed
        {
            get => maxEffectSpeed;
            set
            {
                // Setting the value it already holds returns early, so no PropertyChanged is
                // raised.
                if (maxEffectSpeed == value) return;
                maxEffectSpeed = value;
                OnPropertyChanged(nameof(MaxEffectSpeed));
            }
        }

        public double RampDownDelay
        {
            get => rampDownDelay;
            set
            {
                if (rampDownDelay == value) return;
                rampDownDelay = value;
                OnPropertyChanged(nameof(RampDownDelay));
            }
        }

        public double RampDownTo
        {
            get => rampDownTo;
            set
            {
                if (rampDownTo == value) return;
                rampDownTo = value;
                OnPropertyChanged(nameof(RampDownTo));
            }
        }

        public bool UseVibrationRampDown
        {
            get => useVibrationRampDown;
            set
            {
                if (useVibrationRampDown == value) return;
                useVibrationRampDown = value;
                OnPropertyChanged(nameof(UseVibrationRampDown));
            }
        }

        public double Localization
        {
            get => localization;
            set
            {
                if (localization == value) return;
                localization = value;
                OnPropertyChanged(nameof(Localization));
            }
        }

        protected override IEnumerable<EffectBase> AvailableEffects
        {
            get
            {
                // The four wheel effects come in a fixed front-left, front-right, rear-left,
                // rear-right order, as the same instances on every enumeration.
                yield return FrontLeft;
                yield return FrontRight;
                yield return RearLeft;
                yield return RearRight;
            }
        }

        public override FilterBase Filter => filter;

        public override void SetAudioDefaults(ToneOutput output)
        {
            // Presets the output to a 44 frequency with the high-frequency option off.
            output.UseHighFrequency = false;
            output.Frequency = 44;
        }

        protected override UserControl GetEditControl()
        {
            // Each call builds a new WheelsRumble editor that reads and writes this container's
            // settings through IWheelsRumbleContainer.
            UserControl wheelsRumbleControl = new WheelsRumble
            {
                IWheelsRumbleContainer = this,
            };

            return wheelsRumbleControl;
        }
    }
}
