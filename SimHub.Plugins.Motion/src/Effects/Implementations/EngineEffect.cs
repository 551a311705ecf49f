/*
 * Turns engine RPM, throttle and surge acceleration into a 0..1 vibration level for each seat
 * corner, then sends it to whichever child outputs are active. GetMotionComponentsCore picks one
 * of two generators from EngineEffectShape, and any value other than Legacy uses the second. Both
 * generators first ask IsEngineSilent, which also queues a start pulse in the shared pulseManager
 * when RPMs come back from zero. The legacy path computes one value per game time step, caches it
 * in lastResV1 and sends the same value to all four corners. The second path asks two independent
 * SignalGenerator instances for a left value and a right value on every call. GetHaptics then
 * spreads the corner values to the primary and secondary platforms and gives the strongest corner
 * to the belt and the dedicated heave outputs.
 */
#pragma warning disable IDE0290

using System;
using System.Collections.Generic;
using System.Linq;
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
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;


using TaltaZa.Extensions;


namespace SimHub.Plugins.Motion.Effects.Implementations {
    public partial class EngineEffect : MotionEffectBase<EngineEffectSettings> {
        /// <summary>
        /// Holds the latest second-generator corners in the order left, right, left, right;
        /// ResetStatesCore sets it back to null.
        /// </summary>
        private double[] lastResV2;
        /// <summary>
        /// Cached legacy level; null forces the legacy generator to compute a new value on its next
        /// call, even when the game time has not moved.
        /// </summary>
        private double? lastResV1;
        /// <summary>
        /// Game time in milliseconds of the last computed frame; the legacy path compares against
        /// it to hold its value within one time step.
        /// </summary>
        private double lastUpdate;
        /// <summary>
        /// True while the last seen RPM was zero or below, so the next positive RPM can be treated
        /// as an engine start.
        /// </summary>
        private bool rpmsWereZero;

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";

        /// <summary>
        /// Corner haptics on the main platform; the same capability check as the secondary output,
        /// but aimed at MotionTarget.Primary.
        /// </summary>
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput(
          "Main platform heave pulse",
          MotionTarget.Primary,
          2,
          ChildOutputCategory.Heave,
          UnitKind.Millimeters,
          5,
          i => i.GetCapabilityCornerHaptic()
      );

        private readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput(
          "Secondary platform heave pulse",
          MotionTarget.Secondary,
          2,
          ChildOutputCategory.Heave,
          UnitKind.Millimeters,
          5,
          i => i.GetCapabilityCornerHaptic()
      );

        /// <summary>
        /// Single-axis heave output; it needs the ExtraHeaveMm axis rather than corner haptics, and
        /// GetHaptics feeds it the strongest corner.
        /// </summary>
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput(
            "Dedicated heave pulse",
            MotionTarget.Primary,
            2,
            ChildOutputCategory.DecicatedHeave,
            UnitKind.Millimeters,
            5,
            i => i.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm)
        );


        /// <summary>
        /// Belt tensioner output in percent; it receives the strongest corner value, like the
        /// dedicated heave.
        /// </summary>
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput(
            "Belt pulse",
            MotionTarget.Primary,
            10,
            ChildOutputCategory.BeltTensionner,
            UnitKind.Percent,
            30,
            i => i.GetCapabilityBeltSingleOrDual()
        );

        /// <summary>
        /// Oscillators used only by the legacy generator; the second generator keeps its own set
        /// inside each SignalGenerator.
        /// </summary>
        private TimeBasedLFO lfo = new TimeBasedLFO(100, 1.0);
        private TimeBasedLFO lfo2 = new TimeBasedLFO(100, 1.0);
        private TimeBasedLFO lfo3 = new TimeBasedLFO(100, 1.0);
        private TimeBasedLFO lfo4 = new TimeBasedLFO(100, 1.0);
        private TimeBasedLFO lfoGain = new TimeBasedLFO(100, 1.0);

        /// <summary>
        /// Used only by the outer GetRandomNumber, which the legacy generator calls for its drift
        /// frequency.
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Shared by both generators and by both sides, so one engine-start pulse reaches every
        /// corner.
        /// </summary>
        private PulseManager pulseManager = new PulseManager();

        /// <summary>
        /// Separate generators give the left and right sides their own oscillators, random draws
        /// and mute states.
        /// </summary>
        private SignalGenerator lefts = new SignalGenerator();
        private SignalGenerator rights = new SignalGenerator();

        public EngineEffect()
        {
            // A new effect starts with a gain of 30 before any saved or default settings are
            // applied.
            this.Settings.Gain = 30;

            // Switching the shape changes which panel EffectSettingControl returns, so the UI is
            // told to read it again.
            this.Settings.EngineEffectShapeChanged += (s, e) => this.RaisePropertyChanged(this, "EffectSettingControl");
        }

        protected override void InitSettings(EngineEffectSettings initializedSettings)
        {
            ;
        }

        /// <summary>
        /// Produces one side's second-generator signal; its state carries over between calls, so
        /// each instance must be used for one side only.
        /// </summary>
        class SignalGenerator
        {
            public bool lastIdleSign = false;

            private bool lastRPMSign = false;
            private bool muteRPM = false;
            private bool muteIdle = false;

            private TimeBasedLFO lfo = new TimeBasedLFO(100, 1.0);
            private TimeBasedLFO lfo2 = new TimeBasedLFO(100, 1.0);
            private TimeBasedLFO lfo3 = new TimeBasedLFO(100, 1.0);
            private TimeBasedLFO lfo4 = new TimeBasedLFO(100, 1.0);

            /// <summary>
            /// Seeded from a fresh Guid so that two instances created at the same moment do not
            /// produce the same random sequence.
            /// </summary>
            private Random rnd = new Random(Guid.NewGuid().GetHashCode());

            public double GetRandomNumber(double minimum, double maximum)
            {
                return rnd.NextDouble().Map(0.0, 1.0, minimum, maximum);
            }

            /// <summary>
            /// Mixes an RPM oscillator and an idle oscillator with random frequency jitter and
            /// random muting, scales the mix by load, adds the start pulse and returns a value from
            /// 0 to 1.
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

                // The +1 keeps the division defined when MaxRPMs is zero; the resulting ratio
                // drives the frequency between V2_FrequencyMin and V2_FrequencyHigh.
                var freqMin = (rpm / (maxRpm + 1)).Map(0.2, 0.8, minRpmFrequency, maxRpmFrequency, false);

                // amplitude based on rpm
                double amplitude = rpm.Map(maxRpm*0.1, maxRpm+1, maxGain, 1, true);

                // amplitude based on rpm
                double ampIdle = rpm.Map(maxRpm * 0.1, (maxRpm + 1) / 2.2, 0.8, 0.1, true);

                // amplitude based on throttle
                double idleOnThrottle = 1.0 + ((MathExtensions.Offset(0.0, 100.0, throttle, true) + ((double)-data.AccelerationSurge).Map(-5f, 20f, 0f, 1f, true)) * 0.5).Clamp(0, 0.5);

                // New random factors are drawn on every call: 0.7 to 1.3 for the RPM frequency and
                // 0.4 to 1.6 for the idle frequency, so the pitch keeps wandering.
                double freq1Random = freqMin * GetRandomNumber((1.0 - freqRandomAmplitude / 2.0), (1.0 + freqRandomAmplitude / 2.0));
                double freq2Random = idleFrequency * GetRandomNumber(0.4, (1.6));
                // A per-call level factor between 0.8 and 1.0.
                double ms = (double)GetRandomNumber(1.0 - freqAmplitude, 1.0);

                lfo.Frequency = freq1Random;
                lfo.Amplitude = amplitude;
                lfo2.Frequency = freq2Random;
                lfo2.Amplitude = ampIdle * 1.2 * idleGain;

                var result = lfo.Sample();

                // Each time the RPM oscillator changes sign, a new mute choice is drawn; Next(100)
                // > 70 is true for 71 to 99, so about 29% of half-cycles are dropped.
                if (this.lastRPMSign != result > 0)
                {
                    this.lastRPMSign = result > 0;
                    this.muteRPM = this.rnd.Next(100) > 70;
                }

                if (this.muteRPM)
                    result = 0;



                // Lowering the idle wave by 0.2 makes its positive part shorter than its negative
                // part.
                var idleSignal = lfo2.Sample() - 0.2;


                // Same sign-flip muting for idle, but > 50 drops about 49% of half-cycles.
                if (this.lastIdleSign != idleSignal > 0)
                {
                    this.lastIdleSign = idleSignal > 0;
                    this.muteIdle = this.rnd.Next(100) > 50;
                }

                if (this.muteIdle)
                    idleSignal = 0;

                // idleOnThrottle ranges from 1.0 to 1.5 after its clamp, so load can raise the mix
                // by up to half. The mix is limited to ±1 before the start pulse is added at half
                // strength.
                var signal = ((result + idleSignal) * idleOnThrottle * ms).Clamp(-1.0, 1.0) + pulseManager.GetCurrentValue(data.TimeData) * 0.5;

                // The final clamp turns negative half-waves into zero, so the output is a series
                // of positive bumps.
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
                // Frequencies are shown with no decimals, for example "Idle : 12Hz / Low : 30Hz /
                // High 60Hz".
                var result = Settings.EngineEffectShape == EngineEffectShape.Legacy ? "Legacy generator " : $"Idle : {Settings.V2_FrequencyIdle:0}Hz / Low : {Settings.V2_FrequencyMin:0}Hz / High {Settings.V2_FrequencyHigh:0}Hz";
                return result ?? "";
            }
        }

        /// <summary>
        /// Settings older than version 2 are moved to version 2 by enabling the primary heave
        /// output and copying MaxOutputRange into its output value.
        /// </summary>
        protected override void Upgrade(EngineEffectSettings settings)
        {
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;

                this.primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;

                if (this.primaryHeaveChildOutput.ChildOuputSettings.IsEnabled)
                    this.primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
            }
        }

        /// <summary>
        /// A new list of the four child outputs is built on every read; JsonIgnore keeps it out of
        /// the saved settings.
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

        /// <summary>
        /// Clearing lastResV1 makes the legacy path compute again on its next call; rpmsWereZero
        /// and the oscillators keep their state.
        /// </summary>
        public override void ResetStatesCore()
        {
            this.lastResV1 = null;
            this.lastResV2 = null;
        }

        /// <summary>
        /// Returns a value from minimum up to, but not including, maximum, for example 1 + 0.5 × 4
        /// = 3 for the 1..5 drift range.
        /// </summary>
        public double GetRandomNumber(double minimum, double maximum)
        {
            return rnd.NextDouble() * (maximum - minimum) + minimum;
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, EngineEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            return settings.EngineEffectShape switch
            {
                EngineEffectShape.Legacy => GetMotionComponentsCoreLegacy(geometry, data, settings),
                EngineEffectShape.Version2 => GetMotionComponentsCoreV2(geometry, data, settings),
                _ => GetMotionComponentsCoreV2(geometry, data, settings)
            };
        }

        /// <summary>
        /// Zero while the engine is off or, with StopAtSpeed, at or above StopAtSpeedKmh. When the
        /// RPMs rise from zero a short start pulse is queued, which GetSignal adds on top.
        /// </summary>
        private bool IsEngineSilent(IMotionInputData data, EngineEffectSettings settings)
        {
            if (data.RPMs <= 0)
            {
                rpmsWereZero = true;
                return true;
            }
            if (rpmsWereZero)
            {
                rpmsWereZero = false;
                // The start pulse is queued even when the StopAtSpeed check below then silences
                // the output.
                pulseManager.AddAvent(data.TimeData, 50, 200, 300);
            }
            return settings.StopAtSpeed && data.GroundSpeed >= settings.StopAtSpeedKmh;
        }

        /// <summary>
        /// The first generator: one signal for every corner. Three oscillators run at the engine
        /// rotation frequency (RPM / 60), half of it and twice it, a fourth one adds a slow random
        /// drift, and lfoGain makes the level breathe. The value is computed once per game time
        /// step and held in between.
        /// </summary>
        private IEnumerable<MotionEffectComponent> GetMotionComponentsCoreLegacy(IMotionGeometry geometry, IMotionInputData data, EngineEffectSettings settings)
        {
            var time = data.TimeData.TimeMs;
            // Several calls with the same game time reuse one value, so the oscillators advance
            // only once per time step.
            if (lastResV1 == null || time != lastUpdate)
            {
                lastUpdate = time;
                double value = 0;
                if (!IsEngineSilent(data, settings))
                {
                    // The oscillators follow the crankshaft rotation rate: 3000 RPM gives 50 Hz,
                    // lfo2 runs at 25 Hz and lfo3 at 100 Hz.
                    var baseFrequency = data.RPMs / 60.0;
                    lfo.Frequency = baseFrequency;
                    lfo2.Frequency = baseFrequency / 2;
                    lfo3.Frequency = baseFrequency * 2;
                    lfo4.Frequency = GetRandomNumber(1, 5);
                    lfoGain.Frequency = 0.5;
                    var amplitude = data.RPMs.Map(0, data.MaxRPMs + 1, 0.4, 1, true);
                    // The weights add up to 1 + 0.5 + 0.25 + 0.2 = 1.95, so dividing by 1.95 keeps
                    // the sum within ±1 when each sample is.
                    var signal = (lfo.Sample() + 0.5 * lfo2.Sample() + 0.25 * lfo3.Sample() + 0.2 * lfo4.Sample()) / 1.95;
                    // lfoGain varies the level between 0.8 and 1.0 when it swings from −1 to 1.
                    // Adding 1 and halving moves −1..1 into 0..1, where zero input gives the 0.5
                    // midpoint.
                    value = ((signal * amplitude * (0.9 + 0.1 * lfoGain.Sample()) + 1) / 2).Clamp(0.0, 1.0)
                        + pulseManager.GetCurrentValue(data.TimeData) * 0.5;
                }
                // The clamp is repeated here because the start pulse is added after the first
                // clamp.
                lastResV1 = value.Clamp(0.0, 1.0);
            }
            // All four corners receive the same value, matching the Mono pattern.
            var res = new double[] { lastResV1.Value, lastResV1.Value, lastResV1.Value, lastResV1.Value };
            return GetHaptics(HapticPattern.Mono, res);
        }

        /// <summary>
        /// The second generator: a left and a right SignalGenerator, each with its own oscillators,
        /// so the two sides of the seat drift apart.
        /// </summary>
        private IEnumerable<MotionEffectComponent> GetMotionComponentsCoreV2(IMotionGeometry geometry, IMotionInputData data, EngineEffectSettings settings)
        {
            // When the engine is silent, zeros are still sent so the outputs fall back to rest.
            double left = 0, right = 0;
            if (!IsEngineSilent(data, settings))
            {
                left = lefts.GetSignal(data, pulseManager, settings);
                right = rights.GetSignal(data, pulseManager, settings);
            }
            // Left and right values are written in the order left, right, left, right, matching
            // the LeftRight pattern.
            lastResV2 = new double[] { left, right, left, right };
            lastUpdate = data.TimeData.TimeMs;
            return GetHaptics(HapticPattern.LeftRight, lastResV2);
        }

        /// <summary>
        /// Corner values (0..1) to the active child outputs; the belt and dedicated heave take the
        /// strongest corner.
        /// </summary>
        private IEnumerable<MotionEffectComponent> GetHaptics(HapticPattern pattern, double[] res)
        {
            // The primary and secondary outputs receive every corner value through their attached
            // geometry; ToList builds the whole list before anything is yielded.
            if (primaryHeaveChildOutput.IsActive)
                foreach (var he in primaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(pattern, res, 1, primaryHeaveChildOutput.OutputValue, true, null).ToList())
                    yield return he;
            if (secondaryChildOutput.IsActive)
                foreach (var he in secondaryChildOutput.AttachedGeometry.GetHapticsFromCorners(pattern, res, 1, secondaryChildOutput.OutputValue, true, null).ToList())
                    yield return he;
            // The single-axis outputs cannot show left and right, so they follow the strongest
            // corner.
            var max = res.Max();
            // Sends the raw level and the level scaled by OutputValue, for example 0.6 × 20 = 12
            // percent.
            if (beltChildOutput.IsActive)
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, max, max * beltChildOutput.OutputValue);
            if (dedicatedHeaveChildOutput.IsActive)
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, max, max * dedicatedHeaveChildOutput.OutputValue);
        }

        /// <summary>
        /// Only the second generator has an extra settings panel; for every other shape this
        /// returns null.
        /// </summary>
        [JsonIgnore]
        public Control EffectSettingControl => Settings.EngineEffectShape != EngineEffectShape.Version2 ? null : new EngineEffectV2UI() { EngineEffectSettings = this };

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // New defaults start on the second generator and are already at version 2, so
            // Upgrade's migration does not apply to them.
            this.Settings.SettingsVersion = 2;
            this.Settings.EngineEffectShape = EngineEffectShape.Version2;

            base.LoadDefaultSettingsInternal(targetGameFamily);
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Offered only when the game reports RPM, because both generators depend on it.
            return feedbackCapabilities.RPM;
        }
        /// <summary>
        /// Not available when no real platform geometry is configured.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
            => geometry is not GenericGeometryNull;
    }
}
