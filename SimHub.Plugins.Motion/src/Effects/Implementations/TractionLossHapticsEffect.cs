/*
 * Produces a vibration when the vehicle slides sideways. The ratio of lateral to forward velocity,
 * shaped by ground speed, sets the slip magnitude. That magnitude drives the amplitude and
 * frequency of a time-based LFO, and random grain jitters the frequency. The LFO sample is spread
 * over four corners with a side-focus weighting for the main and secondary platforms, while the
 * belt, dedicated heave and dedicated roll outputs take the slip magnitude directly. Settings
 * older than version 2 are migrated onto the main heave output.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Contracts;
using System.Collections.Generic;
using System.Windows.Controls;
using TaltaZa.Extensions;
using System;
using SimHub.Plugins.Motion.Core;
using System.Linq;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class TractionLossHapticsEffect
            : MotionEffectBase<TractionLossHapticsEffectSettings>
    {
        /// <summary>
        /// The constructor values only apply until the first call, because Amplitude and Frequency
        /// are reassigned before every Sample.
        /// </summary>
        private TimeBasedLFO lfo = new TimeBasedLFO(100, 1);
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, geometry => geometry.GetCapabilityBeltSingleOrDual());
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));
        /// <summary>
        /// Roll is configured in centidegrees (default 50, maximum 200) and divided by 100 when
        /// emitted.
        /// </summary>
        private readonly ChildOutput dedicatedRollChildOutput = new GenericPlatformOutput("Dedicated roll pulse", MotionTarget.Primary, 50, ChildOutputCategory.DedicatedRoll, UnitKind.CentiDegrees, 200, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraRollDegrees));

        public TractionLossHapticsEffect()
        {
        }

        protected override void InitSettings(TractionLossHapticsEffectSettings initializedSettings)
        {
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            this.Settings.SettingsVersion = 2;
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";

        public override string Name => "Traction loss";

        public override string Description => "Simulate vibrations when going sideways";
        public override string Icon => this.SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        /// <summary>
        /// A new settings control is created on every read and given a back reference to this
        /// effect.
        /// </summary>
        public override Control SettingsControl => new TractionLossHapticsEffectUI() { TractionLossHapticsEffect = this };

        public override string RangeLabel => $"{Settings.Sensitivity:0}% sensibility";

        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>()
        {
            primaryHeaveChildOutput,
            secondaryChildOutput,
            dedicatedHeaveChildOutput,
            dedicatedRollChildOutput,
            beltChildOutput,
        };

        /// <summary>
        /// Enables the main heave output and gives it the old MaxOutputRange, then bumps the
        /// version so the migration runs only once.
        /// </summary>
        protected override void Upgrade(TractionLossHapticsEffectSettings settings)
        {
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
        /// A single static generator, seeded from a new Guid's hash, is shared by all instances.
        /// </summary>
        private static Random random = new Random(Guid.NewGuid().GetHashCode());

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, TractionLossHapticsEffectSettings settings, AxisCapabilities axisCapabilities)
        {


            // Forward speed is floored at 0.1 so the ratio stays finite near standstill: lateral 2
            // with forward 20 gives 0.1, while lateral 1 with forward 0 gives 10, before the speed
            // factor is applied.
            var lateralVelocity = data.LocalVelocityLateral / Math.Max(0.1, Math.Abs(data.LocalVelocityForward)) * Math.Sqrt(10d.Offset(60, data.GroundSpeed));

            // The American truck family gets an extra speed-dependent factor on top.
            if (settings.Effect.ParentProfile.TargetGameFamily == GameFamily.AmericasTruck)
            {
                lateralVelocity = 5d.Offset(150, data.GroundSpeed) * lateralVelocity;
            }
            // Zeroing the slip while airborne makes positive, negative and alpha all 0.
            if (data.IsOffGround)
            {
                lateralVelocity = 0;
            }

            // The sign of the slip picks one side: -0.3 gives positive 0.3, negative 0 and alpha
            // 0.3. At most one of the two is non-zero.
            var positive = Math.Max(0, -lateralVelocity);
            var negative = Math.Max(0, lateralVelocity);
            var alpha = Math.Abs(lateralVelocity);

            // Maps the ratio Sensitivity/100 inversely onto 0..2: a ratio of 0 gives 2, 0.5 gives
            // 1 and 1 gives 0.
            var sensitivity = (2 - (settings.Sensitivity / 100) * 2);

            var grainPercent = settings.SignalGrain / 100;
            // The factor is uniform in [1 - g/2, 1 + g/2); with grainPercent 0.2 it falls between
            // 0.9 and 1.1.
            var grainOffset = 1 + (grainPercent * random.NextDouble() - (grainPercent / 2));


            lfo.Amplitude = 0d.Offset(sensitivity, alpha);
            // The frequency is a base of 25 plus 20 times the slip-driven term, scaled by grain.
            // With that term at 0.5 and grain 1, this gives 35.
            lfo.Frequency = (1d.Offset(0, alpha) * 20 + 25) * grainOffset;
            var value = lfo.Sample();
            // A SideFocus of 100 silences the side not slipping, and 0 leaves both sides at full
            // value.
            var inverseSideValue = 1.0 - settings.SideFocus / 100.0;

            // Entries 0 and 2 follow the positive side and entries 1 and 3 the negative side. With
            // no slip, every entry takes the weighted value.
            double[] magnitudes = { positive != 0 ? value : inverseSideValue * value,
                                    negative != 0 ? value : inverseSideValue * value,
                                    positive != 0 ? value : inverseSideValue * value,
                                    negative != 0 ? value : inverseSideValue * value};
            var speedBoost = settings.GetBoost(data.GroundSpeed);

            // The raw side magnitudes use the same pairing as magnitudes and are passed alongside
            // them.
            double[] sides = { positive, negative, positive, negative };

            if (primaryHeaveChildOutput.IsActive)
            {
                // Each output uses its own AttachedGeometry, so the secondary platform's corners
                // are computed from its own geometry.
                foreach (var item in primaryHeaveChildOutput.AttachedGeometry
                    .GetHapticsFromCorners(HapticPattern.LeftRight, magnitudes, 1, primaryHeaveChildOutput.OutputValue * speedBoost, true, sides)
                    .ToList())
                {
                    yield return item;
                }
            }
            if (secondaryChildOutput.IsActive)
            {
                foreach (var item in secondaryChildOutput.AttachedGeometry
                    .GetHapticsFromCorners(HapticPattern.LeftRight, magnitudes, 1, secondaryChildOutput.OutputValue * speedBoost, true, sides)
                    .ToList())
                {
                    yield return item;
                }
            }

            if (beltChildOutput.IsActive)
            {
                // The belt and dedicated heave outputs follow the slip on either side; the
                // dedicated roll output follows only the positive side.
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, alpha, alpha * beltChildOutput.OutputValue * speedBoost);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, alpha, alpha * dedicatedHeaveChildOutput.OutputValue * speedBoost);
            }

            if (dedicatedRollChildOutput.IsActive)
            {
                // Dividing by 100 converts centidegrees to degrees, so an output of 50 with
                // positive slip 1 and boost 1 gives 0.5 degrees.
                yield return new MotionEffectComponent(dedicatedRollChildOutput.MotionTarget, MotionAxis.ExtraRollDegrees, positive, positive * dedicatedRollChildOutput.OutputValue / 100 * speedBoost);
            }

        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.LocalVelocity;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Offered on every geometry except GenericGeometryNull.
            return !(geometry is GenericGeometryNull);
        }
    }
}
