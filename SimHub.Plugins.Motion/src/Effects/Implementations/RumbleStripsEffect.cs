/*
 * Produces pulses while any wheel is on a kerb. Each frame it starts a new pulse in PulseManager
 * once more time has passed since lastPulseStart than the larger of the minimum pulse length and a
 * period derived from ground speed. The current pulse level is multiplied by a cubed speed factor
 * and sent to whichever child outputs are active: corner haptics on the primary and secondary
 * platforms, belt tension, dedicated heave, and dedicated roll signed by kerb side. Upgrade
 * migrates settings older than version 2.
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
    class RumbleStripsEffect : SimplePulseEffectBase<RumbleStripEffectSettings>
    {
        /// <summary>
        /// Slot indices into the four-element elevation array used by the LeftRight haptic pattern;
        /// slots 2 and 3 stay 0 in that case.
        /// </summary>
        private const int LeftGroup = 0;
        private const int RightGroup = 1;

        /// <summary>
        /// Keeps the pulses added by AddAvent and returns their current level, so a pulse already
        /// under way keeps evolving after the wheels leave the kerb.
        /// </summary>
        private PulseManager PulseManager = new PulseManager();

        public RumbleStripsEffect() : base(1.5, "mm", 50)
        {
            Settings.AdvancedRampUpDuration = 10;
            Settings.AdvancedRampDownDuration = 10;
            Settings.AdvancedPulseDuration = 30;
        }
        protected override void InitSettings(RumbleStripEffectSettings initializedSettings)
        {
        }

        /// <summary>
        /// The TimeMs at which the last pulse started. Resetting it to 0 lets the first kerb
        /// contact fire as soon as TimeMs exceeds the repeat interval.
        /// </summary>
        double lastPulseStart = 0;

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";
        public override string Name => "Rumble strips";
        public override string Description => "Adds an additional rumble strips feel";
        public override string Icon => "/SimHub.Plugins.Motion;component/Ressources/RumbleStrip.png";

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        public override void ResetStatesCore()
        {
            lastPulseStart = 0;
        }

        /// <summary>
        /// The lambda decides whether a composite geometry can host this output, here through its
        /// corner haptic capability.
        /// </summary>
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput
            (
            "Main platform heave pulse",
            MotionTarget.Primary,
            2,
            ChildOutputCategory.Heave,
            UnitKind.Millimeters,
            5,
            (ICompositeGeometry geometry) => geometry.GetCapabilityCornerHaptic()
            );

        /// <summary>
        /// Same as the primary heave output but aimed at MotionTarget.Secondary. Its haptics are
        /// built from its own attached geometry.
        /// </summary>
        private readonly ChildOutput secondaryHeaveChildOutput = new GenericPlatformOutput
            (
            "Secondary platform heave pulse",
            MotionTarget.Secondary,
            2,
            ChildOutputCategory.Heave,
            UnitKind.Millimeters,
            5,
            (ICompositeGeometry geometry) => geometry.GetCapabilityCornerHaptic()
            );

        /// <summary>
        /// Available when the geometry reports single or dual belt capability. The output is in
        /// percent.
        /// </summary>
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput
            (
            "Belt pulse",
            MotionTarget.Primary,
            10,
            ChildOutputCategory.BeltTensionner,
            UnitKind.Percent,
            30,
            (ICompositeGeometry geometry) => geometry.GetCapabilityBeltSingleOrDual()
            );

    
        /// <summary>
        /// Available only when the geometry supports the extra heave axis without conversions.
        /// </summary>
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput
            (
            "Dedicated heave pulse",
            MotionTarget.Primary,
            2,
            ChildOutputCategory.DecicatedHeave,
            UnitKind.Millimeters,
            5,
            (ICompositeGeometry geometry) => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm)
            );

        /// <summary>
        /// Available only when the geometry supports the extra roll axis without conversions. The
        /// output is in centidegrees, which GetMotionComponentsCore divides by 100.
        /// </summary>
        private readonly ChildOutput dedicatedRollChildOutput = new GenericPlatformOutput
            (
            "Dedicated roll pulse",
            MotionTarget.Primary,
            50,
            ChildOutputCategory.DedicatedRoll,
            UnitKind.CentiDegrees,
            200,
            (ICompositeGeometry geometry) => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraRollDegrees)
            );

        public override Control SettingsControl => new RumbleStripEffectUI { SimplePulseEffectSettings = new SettingAdapter<RumbleStripEffectSettings>(this) };

        /// <summary>
        /// A new list is built on each access but holds the same field instances. JsonIgnore keeps
        /// the list itself out of serialization.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput> { primaryHeaveChildOutput, secondaryHeaveChildOutput, dedicatedHeaveChildOutput, dedicatedRollChildOutput, beltChildOutput };

        protected override void Upgrade(RumbleStripEffectSettings settings)
        {
            // Settings v2 forces Heave output as enabled (prior to that it was always considered enabled)
            if (settings.SettingsVersion < 2)
            {
                // Stamping version 2 first means this migration runs at most once per settings
                // object.
                settings.SettingsVersion = 2;

                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;

                // IsEnabled was set just above, so the old MaxOutputRange always carries over to
                // the primary heave output value.
                if (primaryHeaveChildOutput.ChildOuputSettings.IsEnabled)
                {
                    primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
                }
            }
        }
        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Fresh defaults are marked as version 2, so the version check in Upgrade leaves them
            // alone.
            this.Settings.SettingsVersion = 2;
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, RumbleStripEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // Speed is capped at 200 and divided by 10. Example: speed 120 gives G 12. A speed of
            // 0 gives G 0, so the floating division below yields infinity and no pulse starts.
            var G = Math.Min(200, data.GroundSpeed) / 10f;

            // The Offset result is cubed, so fractional values shrink sharply: 0.5 becomes 0.125.
            double speedFactor = Math.Pow(MathExtensions.Offset(5d, 100d, (double)data.GroundSpeed, true), 3);

            if (data.WheelsOnKerbs.Any(i => i))
            {
                // The sum of ramp-up, high time, ramp-down and the minimum interval keeps pulses
                // from starting faster than one can play.
                double minimumDuration = settings.GetRampUpDuration() + settings.GetHighDuration() + settings.GetRampDownDuration(300) + settings.MinimumPulseIntervalMS;
                double frequencyDuration = 1000 / G;
                // Example: a 100 ms minimum against 1000/12 ≈ 83.3 ms from speed gives a 100 ms
                // interval. At speed 200 the speed period bottoms out at 50 ms.
                double repeatDuration = Math.Max(minimumDuration, frequencyDuration);

                // The comparison is strict, so exactly one interval after the last start is still
                // too early.
                if (data.TimeData.TimeMs - lastPulseStart > repeatDuration)
                {
                    lastPulseStart = data.TimeData.TimeMs;
                    PulseManager.AddAvent(data.TimeData, settings.GetRampUpDuration(), settings.GetPulseDuration(), settings.GetRampDownDuration(300));
                }
            }

            // This is a level, not a flag. It is read even when no wheel is on a kerb, so a pulse
            // in progress finishes.
            double isPulsing = PulseManager.GetCurrentValue(data.TimeData);

            if (primaryHeaveChildOutput.IsActive)
            {
                var ele = GetElevation(primaryHeaveChildOutput.AttachedGeometry, data, speedFactor, isPulsing);
                // The pattern comes from the main geometry: LeftRight is kept, and every other
                // pattern falls back to Corner.
                var hapticPattern = geometry.GetIdealHapticPattern() == HapticPattern.LeftRight ? HapticPattern.LeftRight : HapticPattern.Corner;

                var haptics = geometry.GetHapticsFromCorners(hapticPattern, ele, 1, primaryHeaveChildOutput.OutputValue).ToList();

                foreach (var haptic in haptics) yield return haptic;
            }

            if (secondaryHeaveChildOutput.IsActive)
            {
                var ele = GetElevation(secondaryHeaveChildOutput.AttachedGeometry, data, speedFactor, isPulsing);
                var hapticPattern = geometry.GetIdealHapticPattern() == HapticPattern.LeftRight ? HapticPattern.LeftRight : HapticPattern.Corner;

                // The pattern still comes from the main geometry, but the haptics are computed on
                // the secondary output's attached geometry.
                var haptics = secondaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(hapticPattern, ele, 1, secondaryHeaveChildOutput.OutputValue).ToList();

                foreach (var haptic in haptics) yield return haptic;
            }

            if (beltChildOutput.IsActive)
            {
                // The same product serves as both the raw and the processed value. Example: output
                // 30, level 1 and speedFactor 0.5 give 15.
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, beltChildOutput.OutputValue * isPulsing * speedFactor, beltChildOutput.OutputValue * isPulsing * speedFactor);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, dedicatedHeaveChildOutput.OutputValue * isPulsing * speedFactor, dedicatedHeaveChildOutput.OutputValue * isPulsing * speedFactor);
            }

            if (dedicatedRollChildOutput.IsActive)
            {
                var roll = GetRoll(data, speedFactor, isPulsing);
                // The raw value is the signed corner count times level and speed. The processed
                // value scales it by OutputValue/100. Example: both left wheels on the kerb at
                // full level and speed give 2, and with output 200 the processed value is 4.
                yield return new MotionEffectComponent(dedicatedRollChildOutput.MotionTarget, MotionAxis.ExtraRollDegrees, roll, roll * dedicatedRollChildOutput.OutputValue / 100);
            }
        }

        /// <summary>
        /// Each left wheel on a kerb adds 1 and each right wheel subtracts 1, so the result ranges
        /// from -2 to 2. All four wheels, or one wheel per side, cancel out to 0.
        /// </summary>
        private static double GetRoll(IMotionInputData data, double speedFactor, double isPulsing)
        {
            double roll = 0;

            if (data.WheelsOnKerbs[(int)CarCorner.LeftFront])
                roll++;
            if (data.WheelsOnKerbs[(int)CarCorner.LeftRear])
                roll++;

            if (data.WheelsOnKerbs[(int)CarCorner.RightFront])
                roll--;
            if (data.WheelsOnKerbs[(int)CarCorner.RightRear])
                roll--;

            return roll * isPulsing * speedFactor;
        }

        /// <summary>
        /// For LeftRight geometries, a front or rear wheel on a side sets that side's slot to the
        /// same level, so two wheels do not add up. Otherwise each of the four corners maps
        /// directly by index. WheelsOnKerbs must have at least four entries.
        /// </summary>
        private static double[] GetElevation(IMotionGeometry geometry, IMotionInputData data, double speedFactor, double isPulsing)
        {
            double[] ele = null;

            if (geometry.GetIdealHapticPattern() == HapticPattern.LeftRight)
            {
                ele = new double[4];

                if (data.WheelsOnKerbs[(int)CarCorner.LeftFront])
                    ele[LeftGroup] = isPulsing * speedFactor;
                if (data.WheelsOnKerbs[(int)CarCorner.RightFront])
                    ele[RightGroup] = isPulsing * speedFactor;

                if (data.WheelsOnKerbs[(int)CarCorner.LeftRear])
                    ele[LeftGroup] = isPulsing * speedFactor;
                if (data.WheelsOnKerbs[(int)CarCorner.RightRear])
                    ele[RightGroup] = isPulsing * speedFactor;
            }
            else
            {
                ele = new double[4];

                for (int i = 0; i < 4; i++)
                {
                    if (data.WheelsOnKerbs[i])
                        ele[i] = isPulsing * speedFactor;
                }
            }

            return ele;
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Only games that report wheels on kerbs can drive this effect.
            return feedbackCapabilities.WheelsOnKerbs;
        }

        /// <summary>
        /// Any geometry except GenericGeometryNull qualifies, because the child outputs check their
        /// own capabilities.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) => geometry is not GenericGeometryNull;
    }
}
