/*
 * Turns the game's ABS flag into short ramped haptic pulses. While ABS is reported active,
 * GetMotionComponentsCore queues a pulse in a PulseManager. Pulses are throttled so a new one
 * starts only after twice the pulse interval has passed since the last. Each call samples the
 * manager's current value and scales it by each active output's value and the speed boost. The
 * outputs are the five child output fields listed by ChildOutputs, and Upgrade moves settings
 * older than version 2 onto the main heave output.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class ABSEffect : SimplePulseEffectWithSpeedBoost
    {
        /// <summary>
        /// Time in ms of the last queued pulse; because it starts at 0, the first activation fires
        /// as soon as the session clock passes the throttle window.
        /// </summary>
        private double lastEnabled = 0;
        private double lastPulseStart = 0;

        /// <summary>
        /// A new list is built on every read and is excluded from JSON serialization; its entries
        /// are the readonly output fields declared below.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>()
        {
            primaryHeaveChildOutput,
            secondaryHeaveChildOutput,
            dedicatedHeaveChildOutput,
            dedicatedPitchChildOutput,
            beltChildOutput,
        };


        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Fresh defaults are stamped version 2 so Upgrade does not migrate them as old
            // settings.
            this.Settings.SettingsVersion = 2;
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";

        /// <summary>
        /// Arguments are name, target platform, default value, category, unit, maximum and a
        /// geometry predicate deciding whether the output is offered; heave outputs use millimetres
        /// with default 2 and maximum 5.
        /// </summary>
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));
        /// <summary>
        /// Pitch is configured in centidegrees (default 50, maximum 200) and divided by 100 when
        /// emitted.
        /// </summary>
        private readonly ChildOutput dedicatedPitchChildOutput = new GenericPlatformOutput("Dedicated pitch pulse", MotionTarget.Primary, 50, ChildOutputCategory.DedicatedPitch, UnitKind.CentiDegrees, 200, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraPitchDegrees));
        private readonly ChildOutput secondaryHeaveChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, geometry => geometry.GetCapabilityBeltSingleOrDual());


        /// <summary>
        /// Holds the queued pulse envelopes, with MaxEvents set to 3.
        /// </summary>
        private PulseManager pulseManager = new PulseManager() { MaxEvents = 3 };



        /// <summary>
        /// Sets default gain 50 with a short ramp up (5) and a longer ramp down (100).
        /// </summary>
        public ABSEffect() : base(2, "mm", 20)
        {
            this.Settings.Gain = 50;
            this.Settings.AdvancedRampUpDuration = 5;
            this.Settings.AdvancedRampDownDuration = 100;
        }

        protected override void InitSettings(SimplePulseEffectSettingsWithSpeedBoost initializedSettings)
        {
        }

        public override string Icon => "/SimHub.Plugins.Motion;component/Ressources/ABS.png";
        public override string Name => "ABS trigger";

        public override string Description => "Adds short pulses during when ABS is triggered";

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        public override void ResetStatesCore()
        {
        }

        /// <summary>
        /// Runs once for settings below version 2: it enables the main heave output and copies
        /// MaxOutputRange into its output value, then bumps the version so the migration is not
        /// repeated.
        /// </summary>
        protected override void Upgrade(SimplePulseEffectSettingsWithSpeedBoost settings)
        {
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;
                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;
                primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
            }
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SimplePulseEffectSettingsWithSpeedBoost settings, AxisCapabilities axisCapabilities)
        {
            var updateRate = 30;
            var Elevation = 1;

            // pulseHz is used as a time in ms; 1000 / updateRate is integer division giving 33.
            // For example, a high duration of 50 gives max(60, 33) = 60, so a new pulse needs more
            // than 120 ms since the previous one.
            var pulseHz = Math.Max(settings.GetHighDuration() + 10, 1000 / updateRate);

            if (data.ABSActive && data.TimeData.TimeMs - lastEnabled > pulseHz * 2)
            {
                // lastEnabled moves only when a pulse is queued, so ABS held on produces a train
                // of pulses spaced by the throttle.
                pulseManager.AddAvent(data.TimeData, settings.GetRampUpDuration(), settings.GetPulseDuration(), settings.GetRampDownDuration(300));
                lastEnabled = data.TimeData.TimeMs;
            }
            // This is sampled on every call, so a queued pulse keeps playing out after ABS
            // switches off; with Elevation at 1, elevation equals value.
            var value = pulseManager.GetCurrentValue(data.TimeData);
            var elevation = Elevation * value;

            var speedBoost = (double)settings.GetBoost(data.GroundSpeed);

            if (primaryHeaveChildOutput.IsActive)
            {
                // Only the two front corners of each platform receive the pulse.
                yield return new MotionEffectComponent(primaryHeaveChildOutput.MotionTarget, MotionAxis.CornerFrontLeftMm, value, elevation * primaryHeaveChildOutput.OutputValue * speedBoost);
                yield return new MotionEffectComponent(primaryHeaveChildOutput.MotionTarget, MotionAxis.CornerFrontRightMm, value, elevation * primaryHeaveChildOutput.OutputValue * speedBoost);
            }

            if (secondaryHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(secondaryHeaveChildOutput.MotionTarget, MotionAxis.CornerFrontLeftMm, value, elevation * secondaryHeaveChildOutput.OutputValue * speedBoost);
                yield return new MotionEffectComponent(secondaryHeaveChildOutput.MotionTarget, MotionAxis.CornerFrontRightMm, value, elevation * secondaryHeaveChildOutput.OutputValue * speedBoost);
            }

            if (beltChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, value, elevation * beltChildOutput.OutputValue * speedBoost);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, value, elevation * dedicatedHeaveChildOutput.OutputValue * speedBoost);
            }

            if (dedicatedPitchChildOutput.IsActive)
            {
                // Dividing by 100 turns centidegrees into degrees: an output of 50 gives 0.5
                // degrees at pulse value 1 and boost 1.
                yield return new MotionEffectComponent(dedicatedPitchChildOutput.MotionTarget, MotionAxis.ExtraPitchDegrees, value, elevation * dedicatedPitchChildOutput.OutputValue / 100 * speedBoost);
            }
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.ABSActive;
        }

        /// <summary>
        /// Corner haptics are required even though the belt and dedicated outputs carry their own
        /// availability predicates.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry.GetCapabilityCornerHaptic();
        }
    }
}
