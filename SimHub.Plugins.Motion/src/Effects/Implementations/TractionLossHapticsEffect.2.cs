/*
 * Turns sideways sliding into vibration on the motion platform, belt tensioner and a dedicated
 * heave axis. Each frame GetMotionComponentsCore derives a signed slide factor from lateral
 * against forward velocity and splits it into left and right parts. It sets the amplitude and
 * frequency of a persistent oscillator from the slide intensity and a random grain jitter, then
 * samples it once. The sample goes to the platforms' corners with the sliding side emphasised,
 * while belt and dedicated heave follow raw intensity. GenericPlatformOutput is the child output
 * type both effects use, its availability decided by a geometry predicate supplied at
 * construction.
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
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    class TractionLossHapticsEffect : MotionEffectBase<TractionLossHapticsEffectSettings>
    {
        /// <summary>
        /// Shared across all instances and seeded from a new Guid so the grain jitter differs
        /// between runs.
        /// </summary>
        private static Random random = new Random(Guid.NewGuid().GetHashCode());
        /// <summary>
        /// Kept across frames so the oscillator phase carries on; its amplitude and frequency are
        /// overwritten on every frame.
        /// </summary>
        private TimeBasedLFO lfo = new TimeBasedLFO(100, 1);

        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2d, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2d, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, geometry => geometry.GetCapabilityBeltSingleOrDual());
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2d, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));

        public TractionLossHapticsEffect() : base()
        {
        }

        protected override void InitSettings(TractionLossHapticsEffectSettings initializedSettings)
        {

        }

        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>()
        {
            primaryHeaveChildOutput,
            secondaryChildOutput,
            dedicatedHeaveChildOutput,
            beltChildOutput
        };

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            Settings.SettingsVersion = 2;
        }

        protected override void Upgrade(TractionLossHapticsEffectSettings settings)
        {
            // Settings older than version 2 get the main heave output enabled and given the old
            // MaxOutputRange.
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;
                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;
                if(primaryHeaveChildOutput.ChildOuputSettings.IsEnabled)
                {
                    primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
                }
                
            }
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";

        public override string Name => "Traction loss";

        public override string Description => "Simulate vibrations when going sideways";

        public override string Icon => this.SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        public override System.Windows.Controls.Control SettingsControl => new TractionLossHapticsEffectUI
        {
            TractionLossHapticsEffect = this
        };

        public override string RangeLabel => this.Settings.Sensitivity.ToString("0") + "% sensibility";

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, TractionLossHapticsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // The ratio's sign follows lateral velocity; clamping forward speed to at least 0.1
            // avoids dividing by zero when stopped, so lateral 2 with forward 0.05 gives 20 before
            // the speed term.
            var factor = ((data.LocalVelocityLateral) / Math.Max(0.1, Math.Abs(data.LocalVelocityForward))) * Math.Sqrt(10.0.Offset(60, data.GroundSpeed, true));

            var effectiveFactor = factor;

            // IL2 game profiles apply an extra speed-based Offset scaling to the factor.
            if (settings.Effect.ParentProfile.TargetGameFamily == GameFamily.IL2)
            {
                effectiveFactor = 5.0.Offset(150, data.GroundSpeed, true) * factor;
            }

            // No vibration while the vehicle is off the ground.
            if (data.IsOffGround)
            {
                effectiveFactor = 0;
            }

            // Only one of left and right can be non-zero: a negative factor feeds left, a positive
            // one right.
            var left = Math.Max(0, -effectiveFactor);
            var right = Math.Max(0, effectiveFactor);
            var intensity = Math.Abs(effectiveFactor);

            var maxAmplitude = (2 - ((settings.Sensitivity / 100) * 2));
            var grain = (settings.SignalGrain / 100);
            // Jitter is centred on 1: with a grain of 0.2 the factor falls between 0.9 and 1.1.
            var grainFactor = 1 + ((grain * random.NextDouble()) - (grain / 2));
            lfo.Amplitude = 0d.Offset(maxAmplitude, intensity, true);
            // Frequency is 25 plus 20 times an intensity-driven Offset term, then scaled by the
            // grain jitter.
            lfo.Frequency = ((1d.Offset(0, intensity, true) * 20) + 25) * grainFactor;
            var sample = lfo.Sample();
            // Corners on the side that is not sliding are scaled by this, so a SideFocus of 100
            // silences them; with no slide on either side every corner gets the scaled sample.
            var outSideMultiplier = (1 - (settings.SideFocus / 100));

            // Entries alternate left and right, front pair first then back pair, matching the
            // elevations array below.
            var values = new[] {
            left != 0 ? sample : outSideMultiplier * sample, ///front pulse
            right != 0 ? sample : outSideMultiplier * sample, ///front pulse
            left != 0 ? sample : outSideMultiplier * sample,  ///back pulse
            right != 0 ? sample : outSideMultiplier * sample, ///back pulse
        };

            var elevations = new[] { left, right, left, right };

            var boost = settings.GetBoost(data.GroundSpeed);

            if (primaryHeaveChildOutput.IsActive)
            {
                // ToList runs the corner mapping before any item is yielded.
                foreach (var item in primaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(HapticPattern.LeftRight, values, 1, primaryHeaveChildOutput.OutputValue * boost, true, elevations).ToList())
                {
                    yield return item;
                }
            }

            if (secondaryChildOutput.IsActive)
            {
                foreach (var item in secondaryChildOutput.AttachedGeometry.GetHapticsFromCorners(HapticPattern.LeftRight, values, 1, secondaryChildOutput.OutputValue * boost, true, elevations).ToList())
                {
                    yield return item;
                }
            }

            if (beltChildOutput.IsActive)
            {
                // Belt and dedicated heave follow the slide intensity, whichever side is sliding.
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, intensity, intensity * beltChildOutput.OutputValue * boost);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, intensity, intensity * dedicatedHeaveChildOutput.OutputValue * boost);
            }
        }

        /// <summary>
        /// Needs local velocity data from the game.
        /// </summary>
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.LocalVelocity;

        /// <summary>
        /// Offered on any platform except the null geometry.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) => !(geometry is GenericGeometryNull);
    }

    /// <summary>
    /// Child output whose availability on a platform comes from the predicate passed in, so each
    /// effect can state per output which geometry capability it needs.
    /// </summary>
    public class GenericPlatformOutput : ChildOutput
    {
        private readonly Func<ICompositeGeometry, bool> availableOnCurrentPlatform;

        public GenericPlatformOutput(string name, MotionTarget motionTarget, double defaultOutputValue, ChildOutputCategory outputCategory, UnitKind unitKind, double inputControlMaximum, Func<ICompositeGeometry, bool> availableOnCurrentPlatform) : base(name, motionTarget, outputCategory, defaultOutputValue, unitKind, inputControlMaximum)
        {
            this.availableOnCurrentPlatform = availableOnCurrentPlatform;
        }

        /// <summary>
        /// Availability is decided each time by calling the stored predicate with the composite
        /// geometry.
        /// </summary>
        internal override bool AvailableOnCurrentPlatform(ICompositeGeometry geometry) => availableOnCurrentPlatform.Invoke(geometry);
    }

}
