/*
 * Turns per-corner suspension velocity into haptic pulses on several optional child outputs: heave
 * pulses on the primary and secondary platforms, a belt tensioner pulse, and dedicated heave,
 * pitch and roll pulses. Each frame the velocities are copied to doubles, zeroed when nearly
 * stationary and optionally held at a lower sample rate. They are then sent to every active child
 * output with a speed-dependent gain boost. The downsampling state lives in lastbounds and
 * lastUpdate and is cleared by ResetStatesCore. Upgrade also changes child output settings when
 * settings older than version 2 are loaded.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class SuspensionEffect : SimpleRangeEffect<SuspensionEffectSettings>
    {
        /// <summary>
        /// Last sampled velocity array and the time in ms it was taken; both are kept between
        /// frames for downsampling.
        /// </summary>
        private double[] lastbounds;
        private double lastUpdate;
        /// <summary>
        /// Each child output gets a name, a target platform, two numeric values, a category, a unit
        /// and a capability check that runs on the geometry.
        /// </summary>
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2,ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2,ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, geometry => geometry.GetCapabilityBeltSingleOrDual());
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2,ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));
        private readonly ChildOutput dedicatedPitchChildOutput = new GenericPlatformOutput("Dedicated pitch pulse", MotionTarget.Primary, 50,ChildOutputCategory.DedicatedPitch, UnitKind.CentiDegrees, 200, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraPitchDegrees));
        private readonly ChildOutput dedicatedRollChildOutput = new GenericPlatformOutput("Dedicated roll pulse", MotionTarget.Primary, 50,ChildOutputCategory.DedicatedRoll, UnitKind.CentiDegrees, 200, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraRollDegrees));

        public SuspensionEffect()
        {
            Settings.CorrectionCurve.GammaFilter.GammaValue = 1.5;
        }

        protected override void InitSettings(SuspensionEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.CornerFrontLeftMm, UnitKind.MetersPerSecondsSquared);
        }

        public override string RangeLabel => $"Up to {Settings.ScalingRange.Input}m/s²";
        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";

        public override string Name => "Suspensions";

        public override string Description => "Road details through suspension telemetry";

        protected override bool ApplyRange => false;

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        public override string Icon => "/SimHub.Plugins.Motion;component/Ressources/SuspensionVelocity.png";

        public override Control SettingsControl => new SuspensionEffectUI() { SuspensionEffect = this };

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // New defaults are marked as version 2 so Upgrade skips its migration for them.
            Settings.SettingsVersion = 2;
        }

        /// <summary>
        /// Excluded from JSON. Each read builds a new list around the same six child output
        /// instances, in this order.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>() { primaryHeaveChildOutput,secondaryChildOutput, dedicatedHeaveChildOutput, dedicatedPitchChildOutput, dedicatedRollChildOutput, beltChildOutput };

        protected override void Upgrade(SuspensionEffectSettings settings)
        {
            // Settings below version 2 get the primary heave pulse enabled, with its output value
            // taken from MaxOutputRange. The version is raised inside the block so this runs once
            // per settings object.
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;
                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;
                if (primaryHeaveChildOutput.ChildOuputSettings.IsEnabled)
                {
                    primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
                }
            }
        }

        /// <summary>
        /// Runs lazily as an iterator, so nothing happens until the caller enumerates the results,
        /// including the downsampling state update.
        /// </summary>
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SuspensionEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // ToArray makes a new array, so zeroing and holding samples never change the telemetry
            // array itself.
            double[] bounds =  data.SuspensionVelocityMs.Select(i => (double)i).ToArray();
            // Below 0.5 ground speed every corner value is forced to zero, so a nearly stopped car
            // produces no pulses.
            if (data.GroundSpeed < 0.5)
            {
                for (int index = 0; index < bounds.Length; index++)
                {
                    bounds[index] = 0;
                }
            }

            var currentTimeMs = data.TimeData.TimeMs;

            if (settings.EnableDownSampling)
            {
                // A sample is taken on the first frame and then whenever at least 1000 /
                // DownSamplingFrequency ms have passed. For example, at 50 the held array is
                // refreshed every 20 ms and reused in between.
                if (lastbounds == null || currentTimeMs - lastUpdate >= 1000 / settings.DownSamplingFrequency)
                {
                    lastbounds = bounds;
                    lastUpdate = currentTimeMs;
                }
                bounds = lastbounds;
            }

            // res and bounds refer to the same array from here on.
            var res = bounds;

            // The boost is derived from ground speed and multiplies every output below.
            var gainboost = settings.GetBoost(data.GroundSpeed);
            if (primaryHeaveChildOutput.IsActive)
            {
                // Half the child output value times the boost is passed along with
                // ScalingRange.Input from the instance Settings; for example, output 5 with boost
                // 1 gives 2.5. ToList materialises the geometry's components before they are
                // yielded.
                foreach (var x in primaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(HapticPattern.Corner, res, Settings.ScalingRange.Input, (primaryHeaveChildOutput.OutputValue  / 2) * gainboost, true, bounds).ToList())
                {
                    yield return x;
                }
            }
            if (secondaryChildOutput.IsActive)
            {
                foreach (var x in secondaryChildOutput.AttachedGeometry.GetHapticsFromCorners(HapticPattern.Corner, res, Settings.ScalingRange.Input, (secondaryChildOutput.OutputValue / 2) * gainboost, true, bounds).ToList())
                {
                    yield return x;
                }
            }

            if (beltChildOutput.IsActive)
            {
                // Belt and dedicated heave both use the largest corner velocity. The raw value and
                // the value scaled by the output value are both passed, each multiplied by the
                // boost.
                double value = res.MaxBy(i => i);

                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, value * gainboost, value * beltChildOutput.OutputValue * gainboost, true);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                double value = res.MaxBy(i => i);

                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, value * gainboost, value * dedicatedHeaveChildOutput.OutputValue * gainboost, true);
            }

            if (dedicatedPitchChildOutput.IsActive)
            {
                double value = GetPitch(res);
                // The pitch and roll child outputs are declared in centidegrees, so the output
                // value is divided by 100. For example, a pitch of 1 with output 200 and boost 1
                // gives 2.
                yield return new MotionEffectComponent(dedicatedPitchChildOutput.MotionTarget, MotionAxis.ExtraPitchDegrees, value * gainboost, value * dedicatedPitchChildOutput.OutputValue / 100 * gainboost, true);
            }

            if (dedicatedRollChildOutput.IsActive)
            {
                double value = GetRoll(res);
                yield return new MotionEffectComponent(dedicatedRollChildOutput.MotionTarget, MotionAxis.ExtraRollDegrees, value * gainboost, value * dedicatedRollChildOutput.OutputValue / 100 * gainboost, true);
            }
        }

        /// <summary>
        /// With four or more values, returns half of (values[0] + values[1]) minus (values[2] +
        /// values[3]), and entries past index 3 are ignored; for example, 2, 2, 0, 0 gives 2. With
        /// fewer than four values it returns the largest one, and null gives 0.
        /// </summary>
        private static double GetPitch(double[] values)
        {
            if (values != null && values.Length >= 4)
            {
                return (values[0] + values[1] - (values[2] +
                    values[3])) / 2;
            }
            if (values == null) return 0;
            return values.MaxBy(i => i);
        }

        /// <summary>
        /// Works like GetPitch but sets indices 0 and 2 against 1 and 3; for example, 1, 0, 1, 0
        /// gives 1.
        /// </summary>
        private static double GetRoll(double[] values)
        {
            if (values != null && values.Length >= 4)
            {
                return (values[0] + values[2] - (values[1] +
                    values[3])) / 2;
            }
            if (values == null) return 0;
            return values.MaxBy(i => i);
        }

        public override void ResetStatesCore()
        {
            // Clearing the held sample forces a fresh sample on the next frame, whatever the
            // elapsed time.
            lastbounds = null;
            base.ResetStatesCore();
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Partial suspension velocity support is enough to enable the effect.
            return feedbackCapabilities.SuspensionVelocity || feedbackCapabilities.SuspensionVelocityPartial;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry is not GenericGeometryNull;
        }
    }
}
