/*
 * Defines a road rumble effects container with four per-wheel rumble effects and the settings that
 * tune them. The settings are max effect speed, ramp-down delay and target, a vibration ramp-down
 * switch and localization, and each raises PropertyChanged only when its value really changes. The
 * base class reads the effects through AvailableEffects, and GetEditControl builds a WheelsRumble
 * editor bound back to this container through IWheelsRumbleContainer. Its metadata targets
 * Interhaptics audio output with no Interhaptics type, and it works with a NoToneOutput.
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
        audioOutputType: DeviceTarget.Interhaptics,
        interhapticsType: DeviceTarget.None)]
    public class InterhapticsWheelsRumbleContainer : EffectsContainerBase<NoToneOutput>, IWheelsRumbleContainer
    {
        /// <summary>
        /// A new Guid is made for each instance, and JsonIgnore keeps it out of saved JSON, so it
        /// is never restored from settings.
        /// </summary>
        [JsonIgnore]
        public Guid GrassSyncKey { get; } = Guid.NewGuid();

        private GammaFilter filter;

        /// <summary>
        /// The wheel effects are get-only and JsonIgnore'd, so the same four instances live as long
        /// as the container. Front wheels map to Left and Right placements, rear wheels to LowLeft
        /// and LowRight.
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
        /// These field values hold until LoadDefaultSettings runs. Before that, ramp-down is off
        /// and localization is 100.
        /// </summary>
        private double maxEffectSpeed = 80;

        private double rampDownDelay = 1000;

        private double rampDownTo = 25;

        private bool useVibrationRampDown;

        private double localization = 100;

        public InterhapticsWheelsRumbleContainer()
        {
            // Gain starts at 90 on every new instance, before any settings are loaded.
            Gain = 90;
        }

        public override void SetDefaults(OutputMode mode)
        {
            base.SetDefaults(mode);
        }

        public override void LoadDefaultSettings()
        {
            // Turns ramp-down on and lowers localization from 100 to 50 before the base defaults
            // run. The other settings keep their field initial values.
            UseVibrationRampDown = true;
            Localization = 50;
            base.LoadDefaultSettings();
        }

        public double MaxEffectSpeed
        {
            get => maxEffectSpeed;
            set
            {
                // The equality check means assigning the current value raises no PropertyChanged,
                // so bound editors are not refreshed for nothing.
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
                // Yields the wheels in a fixed order: front left, front right, rear left, rear
                // right. Each enumeration returns the same four instances.
                yield return FrontLeft;
                yield return FrontRight;
                yield return RearLeft;
                yield return RearRight;
            }
        }

        public override FilterBase Filter => filter;

        public override void SetAudioDefaults(NoToneOutput output)
        {
        }

        protected override UserControl GetEditControl()
        {
            // A fresh editor is built on each call and handed this container through the
            // interface, so edits go straight to these properties.
            UserControl wheelsRumbleControl = new WheelsRumble
            {
                IWheelsRumbleContainer = this,
            };

            return wheelsRumbleControl;
        }
    }
}
