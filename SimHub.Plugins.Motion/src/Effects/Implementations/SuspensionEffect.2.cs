/*
 * Turns suspension velocity telemetry into haptic pulses. Each frame the velocities are copied,
 * zeroed when the car is almost stopped, and optionally held at a lower update rate. They are then
 * scaled by a speed-dependent boost and sent to whichever of four child outputs are active: corner
 * heave on the primary platform, corner heave on the secondary platform, a belt tensioner value
 * and a dedicated heave axis. The down-sampling state lives in two fields that persist across
 * frames and are cleared by ResetStatesCore. Upgrade migrates version-1 settings into the primary
 * heave child output.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Attributes;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Geometry.Extensions;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class SuspensionEffect : SimpleRangeEffect<SuspensionEffectSettings>
    {
        /// <summary>
        /// Velocity array held by down-sampling and the frame time it was taken. A null array makes
        /// the next frame's values be accepted at once.
        /// </summary>
        double[] lastbounds;
        double lastUpdate;

        /// <summary>
        /// Each child output is given a target platform, a category, a unit and a selector that
        /// picks the matching capability from the geometry. ChildOutputs lists these four
        /// instances, and GetMotionComponentsCore reads their IsActive and OutputValue.
        /// </summary>
        readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, geometry => geometry.GetCapabilityBeltSingleOrDual());
        readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));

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

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        protected override bool ApplyRange => false;

        public override string Icon => "/SimHub.Plugins.Motion;component/Ressources/SuspensionVelocity.png";

        public override Control SettingsControl => new SuspensionEffectUI()
        {
            SuspensionEffect = this,
        };

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // Newly loaded defaults are stamped version 2, so Upgrade leaves them alone.
            base.LoadDefaultSettingsInternal(targetGameFamily);
            Settings.SettingsVersion = 2;
        }

        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput> { primaryHeaveChildOutput, secondaryChildOutput, dedicatedHeaveChildOutput, beltChildOutput };

        protected override void Upgrade(SuspensionEffectSettings settings)
        {
            // Upgrade from version 1 to 2
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;
                // Version-1 settings keep their old output range by turning on primary heave and
                // copying MaxOutputRange into its output value.
                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;
                if (primaryHeaveChildOutput.ChildOuputSettings.IsEnabled)
                {
                    primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
                }
            }
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SuspensionEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // ToArray gives a fresh array, so the zeroing and holding below never alter the
            // telemetry data itself.
            var velocityBounds = data.SuspensionVelocityMs.Select(i => (double)i).ToArray();

            // Below 0.5 ground speed every velocity becomes 0, so a stopped car produces no
            // pulses.
            if (data.GroundSpeed < 0.5)
            {
                for (int i = 0; i < velocityBounds.Length; i++)
                {
                    velocityBounds[i] = 0;
                }
            }

            var time = data.TimeData.TimeMs;
            if (settings.EnableDownSampling)
            {
                // Example: with DownSamplingFrequency 20 the period is 1000/20 = 50, so a new
                // array is taken only once 50 ms have passed since lastUpdate. Frames in between
                // reuse the held array.
                if (lastbounds == null || time - lastUpdate >= 1000d / settings.DownSamplingFrequency)
                {
                    lastbounds = velocityBounds;
                    lastUpdate = time;
                }
                // Because velocityBounds itself is replaced, the held values also feed
                // originalValues below.
                velocityBounds = lastbounds;
            }

            var bounds = velocityBounds;
            // Boost depends on ground speed and multiplies every output of this frame.
            var gainboost = settings.GetBoost(data.GroundSpeed);

            if (primaryHeaveChildOutput.IsActive)
            {
                // Amplitude is half the child's output value times the boost, measured against
                // ScalingRange.Input. ToList evaluates all corner values before any are yielded.
                foreach (var childValue in primaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(HapticPattern.Corner, bounds, Settings.ScalingRange.Input, primaryHeaveChildOutput.OutputValue / 2 * gainboost, dynamicRangeCompressionApplied: true, originalValues: velocityBounds).ToList())
                {
                    yield return childValue;
                }
            }

            if (secondaryChildOutput.IsActive)
            {
                foreach (var childValue in secondaryChildOutput.AttachedGeometry.GetHapticsFromCorners(HapticPattern.Corner, bounds, Settings.ScalingRange.Input, secondaryChildOutput.OutputValue / 2 * gainboost, dynamicRangeCompressionApplied: true, originalValues: velocityBounds).ToList())
                {
                    yield return childValue;
                }
            }

            if (beltChildOutput.IsActive)
            {
                // The belt and dedicated heave outputs take only the largest corner velocity.
                // Example: max 0.4, boost 1, OutputValue 10 gives input 0.4 and output 4.
                var res = bounds.MaxBy(i => i);
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, res * gainboost, res * beltChildOutput.OutputValue * gainboost, true);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                var res = bounds.MaxBy(i => i);
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, res * gainboost, res * dedicatedHeaveChildOutput.OutputValue * gainboost, true);
            }
        }

        public override void ResetStatesCore()
        {
            // With the held array cleared, the first frame after a reset uses fresh values
            // regardless of lastUpdate.
            lastbounds = null;
            base.ResetStatesCore();
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Full or partial suspension velocity support from the game is enough.
            return feedbackCapabilities.SuspensionVelocity || feedbackCapabilities.SuspensionVelocityPartial;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // A GenericGeometryNull platform cannot take this effect.
            if (geometry is GenericGeometryNull)
            {
                return false;
            }

            return true;
        }
    }
}
