/*
 * Makes a vibration whose strength and speed follow how fast the aircraft is pitching and rolling.
 * On each frame, GetMotionComponentsCore combines pitch and roll rates into one magnitude and
 * compares it against a level set by Sensitivity. It then rewrites the amplitude and frequency of
 * a shared oscillator, with SignalGrain adding a random jitter to the frequency. One oscillator
 * sample is sent to every active output. The primary and secondary platforms use the geometry's
 * corner haptics; the belt and dedicated heave outputs scale the sample directly. Each output is
 * multiplied by its OutputValue and a ground-speed boost.
 */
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
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    class WingsLoadHapticsEffect : MotionEffectBase<WingsLoadHapticsEffectSettings>
    {
        public WingsLoadHapticsEffect() : base()
        {
        }

        protected override void InitSettings(WingsLoadHapticsEffectSettings initializedSettings)
        {
        }

        //=================================================================================================
        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";
        public override string Name => "Wings load";
        public override string Description => "Simulate vibrations when changing direction";
        public override string Icon => RessourcesBasePath + "FlightWingsLoad.png";
        public override MotionCategory MotionCategory => MotionCategory.Haptic;
        public override Control SettingsControl => new WingsLoadHapticsEffectUI() { WingsLoadHapticsEffect = this };
        /// <summary>
        /// Shows the sensitivity as a whole-number percentage.
        /// </summary>
        public override string RangeLabel => Settings.Sensitivity.ToString("0") + "% sensibility";

        //=================================================================================================
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, (geometry) => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, (geometry) => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, (geometry) => geometry.GetCapabilityBeltSingleOrDual());
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, maxOutput: 5, (geometry) => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));

        //=================================================================================================
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>()
        {
            primaryHeaveChildOutput, 
            secondaryChildOutput,
            dedicatedHeaveChildOutput,
            beltChildOutput
        };

        //=================================================================================================
        protected override void Upgrade(WingsLoadHapticsEffectSettings settings)
        {
            // Settings older than version 2 turn on the primary heave output and carry the old
            // MaxOutputRange into it.
            if(settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;
                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;
                primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
            }
        } 
        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // New defaults are marked as version 2, so Upgrade leaves the child output defaults
            // alone.
            Settings.SettingsVersion = 2;
        }
        //=================================================================================================
        TimeBasedLFO lfo = new TimeBasedLFO(100, 1);
        /// <summary>
        /// One generator is reused for every frame's grain jitter.
        /// </summary>
        Random random = new Random();

        //=================================================================================================
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, WingsLoadHapticsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // Pitch rate counts double and roll rate counts half. For example, pitch 10 and roll
            // 20 give √(20² + 10²) = √500 ≈ 22.4.
            var sumCornerForces = Math.Sqrt(Math.Pow(data.OrientationPitchVelocityDegreesPerSecond * 2, 2) + Math.Pow(data.OrientationRollVelocityDegreesPerSecond / 2, 2));
            int MaxAmp = 150;
            // A higher Sensitivity lowers this level from the 150 maximum, so smaller rates are
            // enough to produce output.
            double amplitude = MaxAmp - (settings.Sensitivity / 100 * MaxAmp);
            double maxGrainEffect = settings.SignalGrain / 100;
            // grain falls between 1 − maxGrainEffect/2 and 1 + maxGrainEffect/2; a SignalGrain of
            // 0 leaves it at exactly 1.
            double grain = 1 + (maxGrainEffect * random.NextDouble() - maxGrainEffect / 2);
            // The Offset result is squared, so the amplitude is never negative.
            lfo.Amplitude = (float)Math.Pow(0.0.Offset(amplitude, sumCornerForces), 2);
            // The frequency starts from 40 and is lowered by the Offset result times 5 times the
            // grain jitter.
            lfo.Frequency = -(float)(amplitude.Offset(0, sumCornerForces) * 5 * grain) + 40;

            var sample = lfo.Sample();

            // All four corners get the same sample, and the extra oscillation is the same as the
            // base, so the shape comes from the LeftRight pattern and the scale.
            var baseOscillation = new double[4] { sample, sample, sample, sample };
            var extraOscillation = new double[4] { sample, sample, sample, sample };

            var boost = settings.GetBoost(data.GroundSpeed);
            var list = new List<MotionEffectComponent>();
            
            if (primaryHeaveChildOutput.IsActive)
            {
                // ToList runs the corner haptics immediately, so each output is added to the list
                // in order.
                list.AddRange(primaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(HapticPattern.LeftRight, baseOscillation, 1,
                    primaryHeaveChildOutput.OutputValue * boost, true, extraOscillation).ToList());
            }
            
            if (secondaryChildOutput.IsActive)
            {
                list.AddRange(secondaryChildOutput.AttachedGeometry.GetHapticsFromCorners(HapticPattern.LeftRight, baseOscillation, 1,
                    secondaryChildOutput.OutputValue * boost, true, extraOscillation).ToList());
            }

            if (beltChildOutput.IsActive)
            {
                // The belt takes the raw sample as its input value, scaled by its percentage
                // OutputValue and the boost.
                list.Add(new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, sample,
                    sample * beltChildOutput.OutputValue * boost, false));
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                list.Add(new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, sample,
                    sample * dedicatedHeaveChildOutput.OutputValue * boost, false));
            }

            // Components are gathered in a list rather than yielded, so the whole result is built
            // in one call.
            return list;
        }

        //=================================================================================================
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.RollChangeVelocity || feedbackCapabilities.PitchChangeVelocity || feedbackCapabilities.YawChangeVelocity;
        /// <summary>
        /// Hidden when no motion geometry is configured.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) => geometry is not GenericGeometryNull;
    }
}
