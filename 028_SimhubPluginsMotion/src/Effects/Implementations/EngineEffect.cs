#pragma warning disable IDE0290

using System;
using System.Collections.Generic;
using System.Windows.Controls;

using GameReaderCommon;
using GameReaderCommon.Feedback;

using Newtonsoft.Json;

using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;


using TaltaZa.Extensions;


namespace SimHub.Plugins.Motion.Effects.Implementations {
    public partial class EngineEffect : MotionEffectBase<EngineEffectSettings> {
        private double[] lastResV2;
        private double? lastResV1;
        private double lastUpdate;
        private bool rpmsWereZero;

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";

        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput(
          name: "Main platform heave pulse",
          output: MotionTarget.Primary,
          sum: 2,
          childOutputCategory: ChildOutputCategory.Heave,
          UnitKind.Millimeters,
          outputValue: 5,
          geometryRestrictions: i => i.GetCapabilityCornerHaptic()
      );

        private readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput(
          name: "Secondary platform heave pulse",
          output: MotionTarget.Secondary,
          sum: 2,
          childOutputCategory: ChildOutputCategory.Heave,
          UnitKind.Millimeters,
          outputValue: 5,
          geometryRestrictions: i => i.GetCapabilityCornerHaptic()
      );

        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput(
            name: "Dedicated heave pulse",
            output: MotionTarget.Primary,
            sum: 2,
            childOutputCategory: ChildOutputCategory.DecicatedHeave,
            UnitKind.Millimeters,
            outputValue: 5,
            geometryRestrictions: i => i.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm)
        );


        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput(
            name: "Belt pulse",
            output: MotionTarget.Primary,
            sum: 10,
            childOutputCategory: ChildOutputCategory.BeltTensionner,
            UnitKind.Percent,
            outputValue: 30,
            geometryRestrictions: i => i.GetCapabilityBeltSingleOrDual()
        );

        private TimeBasedLFO lfo = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);
        private TimeBasedLFO lfo2 = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);
        private TimeBasedLFO lfo3 = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);
        private TimeBasedLFO lfo4 = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);
        private TimeBasedLFO lfoGain = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);

        /// <summary>
        /// Shared by the legacy and V2 paths; seeded from the clock, unlike the per-generator
        /// instances.
        /// </summary>
        private Random rnd = new Random();

        private PulseManager pulseManager = new PulseManager();

        private SignalGenerator lefts = new SignalGenerator();
        private SignalGenerator rights = new SignalGenerator();

        public EngineEffect()
        {
            this.Settings.Gain = 30;

            this.Settings.EngineEffectShapeChanged += (s, e) => this.RaisePropertyChanged(this, "EffectSettingControl");
        }

        protected override void InitSettings(EngineEffectSettings initializedSettings)
        {
            ;
        }

        /// <summary>
        /// Produces one side's V2 engine signal per frame. Each instance keeps its own oscillators,
        /// random source and mute state, so left and right drift apart instead of moving in
        /// lockstep.
        /// </summary>
        class SignalGenerator
        {
            public bool lastIdleSign = false;

            private bool lastRPMSign = false;
            private bool muteRPM = false;
            private bool muteIdle = false;

            private TimeBasedLFO lfo = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);
            private TimeBasedLFO lfo2 = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);
            private TimeBasedLFO lfo3 = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);
            private TimeBasedLFO lfo4 = new TimeBasedLFO(targetFrequency: 100, startFrequency: 1.0);

            /// <summary>
            /// Seeded from a fresh Guid so that two generators created in the same tick do not
            /// share a clock-based seed and produce identical sequences.
            /// </summary>
            private Random rnd = new Random(Guid.NewGuid().GetHashCode());

            public double GetRandomNumber(double minimum, double maximum)
            {
                // Maps a uniform 0..1 draw onto [minimum, maximum].
                return rnd.NextDouble().Map(0.0, 1.0, minimum, maximum);
            }

            /// <summary>
            /// Returns a value in 0..1. The RPM tone and the idle tone are each randomly muted for
            /// a half-cycle at a time, which gives the rumble its uneven feel.
            /// </summary>
            public double GetSignal(IMotionInputData data, PulseManager pulseManager, EngineEffectSettings settings)
            {
                double freqAmplitude = 0.2;
                double freqRandomAmplitude = 0.6;

                double rpm = data.RPMs;
                double throttle = data.Throttle;
                double maxRpm = data.MaxRPMs;

                double minRpmFrequency = settings.V2_FrequencyMin;
                double maxRpmFrequency = settings.V2_FrequencyHigh;
                double idleFrequency = settings.V2_FrequencyIdle;

                double idleGain = settings.V2_GainIdle / 100.0;
                double maxGain = settings.V2_GainHigh / 100.0;

                // The +1 keeps the ratio finite when MaxRPMs is 0. With clamping off, ratios below
                // 0.2 or above 0.8 extrapolate past the configured min/high frequencies. Example:
                // min 20, high 60, ratio 0.5 gives 40Hz.
                var freqMin = (rpm / (maxRpm + 1)).Map(0.2, 0.8, minRpmFrequency, maxRpmFrequency, false);

                // amplitude based on rpm
                double amplitude = rpm.Map(maxRpm*0.1, maxRpm+1, maxGain, 1, true);

                // amplitude based on rpm
                double ampIdle = rpm.Map(maxRpm * 0.1, (maxRpm + 1) / 2.2, 0.8, 0.1, true);

                // amplitude based on throttle
                double idleOnThrottle = 1.0 + ((MathExtensions.Offset(0.0, 100.0, throttle, true, true) + (-data.AccelerationSurge).Map(-5f, 20f, 0f, 1f, true)) * 0.5).Clamp(0, 0.5);

                // Jitters the RPM frequency by ±30% around freqMin, for example 40Hz becomes
                // anywhere in 28..52Hz.
                double freq1Random = freqMin * GetRandomNumber((1.0 - freqRandomAmplitude / 2.0), (1.0 + freqRandomAmplitude / 2.0));
                double freq2Random = idleFrequency * GetRandomNumber(0.4, (1.6));
                // Per-sample amplitude jitter in 0.8..1.0.
                double ms = (double)GetRandomNumber(1.0 - freqAmplitude, 1.0);

                lfo.Frequency = freq1Random;
                lfo.Amplitude = amplitude;
                lfo2.Frequency = freq2Random;
                lfo2.Amplitude = ampIdle * 1.2 * idleGain;

                var result = lfo.Sample();

                // Mute is re-rolled only when the sample changes sign, so a mute lasts a whole
                // half-cycle. Next(100) > 70 mutes about 29% of half-cycles.
                if (this.lastRPMSign != result > 0)
                {
                    this.lastRPMSign = result > 0;
                    this.muteRPM = this.rnd.Next(100) > 70;
                }

                if (this.muteRPM)
                    result = 0;



                // The 0.2 offset biases idle pulses downward, so only the peaks survive the final
                // 0..1 clamp.
                var idleSignal = lfo2.Sample() - 0.2;


                if (this.lastIdleSign != idleSignal > 0)
                {
                    this.lastIdleSign = idleSignal > 0;
                    // Idle half-cycles are muted about 49% of the time, which is sparser than the
                    // RPM tone.
                    this.muteIdle = this.rnd.Next(100) > 50;
                }

                if (this.muteIdle)
                    idleSignal = 0;

                // The engine part is clamped to ±1 before the pulse is added, so pulses contribute
                // at most 0.5 on top. The final clamp then drops negative lobes, leaving a
                // unipolar output.
                var signal = ((result + idleSignal) * idleOnThrottle * ms).Clamp(-1.0, 1.0) + pulseManager.GetCurrentValue(data.TimeData) * 0.5;

                return signal.Clamp(0.0, 1.0);
            }
        }

        public override string Icon => "/SimHub.Plugins.Motion;component/Ressources/Engine.png";

        public override string Name => "Engine vibration";
        public override string Description => "An RPM and engine load based tactile output";

        public override MotionCategory MotionCategory => MotionCategory.Haptic;
        public override System.Windows.Controls.Control SettingsControl => new EngineEffectUI() { Effect = this };
        public override string RangeLabel
        {
            get
            {
                var result = Settings.EngineEffectShape == EngineEffectShape.Legacy ? "Legacy generator " : $"Idle : {Settings.V2_FrequencyIdle:0}Hz / Low : {Settings.V2_FrequencyMin:0}Hz / High {Settings.V2_FrequencyHigh:0}Hz";
                // Both ternary branches are non-null, so the fallback never applies.
                return result ?? "";
            }
        }

        protected override void Upgrade(EngineEffectSettings settings)
        {
            // Migration runs only for settings older than version 2 and stamps the version first,
            // so it is not applied again on later loads.
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;

                this.primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;

                // The heave output takes over the old MaxOutputRange as its amplitude.
                if (this.primaryHeaveChildOutput.ChildOuputSettings.IsEnabled)
                    this.primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
            }
        }

        /// <summary>
        /// Built fresh on each access from the four fixed instances, so callers always see the same
        /// outputs in the same order.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs =>
            new List<ChildOutput>()
            {
            primaryHeaveChildOutput,
            secondaryChildOutput,
            dedicatedHeaveChildOutput,
            beltChildOutput
            };

        public override void ResetStatesCore()
        {
            // Null marks "no previous result", so the next frame starts without history instead of
            // blending from a stale value.
            this.lastResV1 = null;
            this.lastResV2 = null;
        }

        public double GetRandomNumber(double minimum, double maximum)
        {
            return rnd.NextDouble() * (maximum - minimum) + minimum;
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, EngineEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // Unknown shape values fall back to V2, matching the default chosen in
            // LoadDefaultSettingsInternal.
            return settings.EngineEffectShape switch
            {
                EngineEffectShape.Legacy => GetMotionComponentsCoreLegacy(geometry, data, settings),
                EngineEffectShape.Version2 => GetMotionComponentsCoreV2(geometry, data, settings),
                _ => GetMotionComponentsCoreV2(geometry, data, settings)
            };
        }

        [JsonIgnore]
        public Control EffectSettingControl => Settings.EngineEffectShape != EngineEffectShape.Version2 ? null : new EngineEffectV2UI() { EngineEffectSettings = this };

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // Version is set to 2 so Upgrade does not treat fresh defaults as old settings and
            // overwrite the heave output.
            this.Settings.SettingsVersion = 2;
            this.Settings.EngineEffectShape = EngineEffectShape.Version2;

            base.LoadDefaultSettingsInternal(targetGameFamily);
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // The effect is driven by RPM, so it is offered only when the game reports it.
            return feedbackCapabilities.RPM;
        }
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
            => geometry is not GenericGeometryNull;
    }
}
