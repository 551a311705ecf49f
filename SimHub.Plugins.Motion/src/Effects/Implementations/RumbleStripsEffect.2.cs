/*
 * Adds short pulses while any wheel is on a kerb, sent to up to four child outputs: primary and
 * secondary platform heave, a dedicated heave axis and a belt tensioner. A pulse starts only when
 * the last start is older than a gap that lengthens at low speed. PulseManager turns started
 * pulses into a current level each frame. That level, scaled by a speed factor, goes out as
 * per-corner elevations or as a single axis value. lastPulseStart carries the timing across frames
 * and ResetStatesCore sets it back to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Motion.Models;
using TaltaZa;
using TaltaZa.Extensions;
using GameReaderCommon;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.Composites;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class RumbleStripsEffect : SimplePulseEffectBase<RumbleStripEffectSettings>
    {
        /// <summary>
        /// Milliseconds from data.TimeData.TimeMs at which the last pulse started; compared each
        /// frame to decide whether a new one may begin.
        /// </summary>
        private double lastPulseStart = 0;

        private PulseManager PulseManager = new PulseManager();

        /// <summary>
        /// Each child output is offered only where its lambda finds support on the geometry: corner
        /// haptics for platform heave, single or dual belt for the belt, and ExtraHeaveMm without
        /// conversions for dedicated heave.
        /// </summary>
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse",
            MotionTarget.Primary, 2, 
            ChildOutputCategory.Heave, 
            UnitKind.Millimeters, 5D, static geometry => geometry.GetCapabilityCornerHaptic());

        private readonly ChildOutput secondaryHeaveChildOutput = new GenericPlatformOutput("Secondary platform heave pulse",
            MotionTarget.Secondary, 2, 
            ChildOutputCategory.Heave, UnitKind.Millimeters, 5D, static geometry => geometry.GetCapabilityCornerHaptic());

        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse",
            MotionTarget.Primary, 10, 
            ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, static geometry => geometry.GetCapabilityBeltSingleOrDual());

        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse",
            MotionTarget.Primary, 2, 
            ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5D, static geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));

        public RumbleStripsEffect() : base(1.5, "mm", 50)
        {
            Settings.AdvancedRampUpDuration = 10;
            Settings.AdvancedRampDownDuration = 10;
            Settings.AdvancedPulseDuration = 30;
        }

        protected override void InitSettings(RumbleStripEffectSettings initializedSettings)
        {
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";
        public override string Name => "Rumble strips";

        public override string Description => "Adds an additional rumble strips feel";

        public override string Icon => "/SimHub.Plugins.Motion;component/Ressources/RumbleStrip.png";

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        public override void ResetStatesCore()
        {
            lastPulseStart = 0;
        }

        public override Control SettingsControl => new RumbleStripEffectUI { SimplePulseEffectSettings = new SettingAdapter<RumbleStripEffectSettings>(this) };

        /// <summary>
        /// JsonIgnore keeps the list out of Newtonsoft serialization; a new list is built on every
        /// access.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>()
        {
           primaryHeaveChildOutput,secondaryHeaveChildOutput,dedicatedHeaveChildOutput, beltChildOutput
        };

        protected override void Upgrade(RumbleStripEffectSettings settings)
        {
            // Migrates settings below version 2: the primary heave output is switched on and takes
            // MaxOutputRange as its output value, and the version is raised so this does not
            // repeat for those settings.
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

        protected override void LoadDefaultSettingsInternal(GameReaderCommon.GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Marks fresh defaults as version 2, so the migration in Upgrade, which acts only
            // below 2, leaves them alone.
            Settings.SettingsVersion = 2;
        }


        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(
            IMotionGeometry geometry, IMotionInputData data,
            RumbleStripEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // Speed is capped at 200 for the pulse gap: radiusFromSpeed is a tenth of it, so the
            // speed-based gap is 1000/10 = 100 ms at speed 100 and 1000/20 = 50 ms at 200 or
            // above.
            var playerSpeed = Math.Min(200, data.GroundSpeed);
            var radiusFromSpeed = (playerSpeed / 10);
            // Unlike the gap, the speed factor uses the uncapped ground speed; the Offset result
            // is cubed and multiplies every output below.
            var speedFactor = Math.Pow(MathExtensions.Offset(5, 100, data.GroundSpeed), 3);

            if (data.WheelsOnKerbs.Any(i => i))
            {
                // The gap between pulse starts is the larger of a full pulse plus the minimum
                // interval and the speed-based gap; for example ramps of 10 and 10, high time 30
                // and minimum interval 20 give 70 ms, which beats 50 ms at speed 200 but loses to
                // 100 ms at speed 100.
                var pulseDuration = Math.Max(settings.GetRampUpDuration()+
                    settings.GetHighDuration()+settings.GetRampDownDuration() + settings.MinimumPulseIntervalMS, 
                    1000/radiusFromSpeed);
                // Needs strictly more than the gap since the last start; with lastPulseStart at 0,
                // the first kerb contact once TimeMs exceeds the gap fires at once.
                if ((data.TimeData.TimeMs - lastPulseStart) > pulseDuration)
                {
                    lastPulseStart = data.TimeData.TimeMs;
                    PulseManager.AddAvent(data.TimeData, 
                        settings.GetRampUpDuration(), 
                        settings.GetPulseDuration(), 
                        settings.GetRampDownDuration());
                }
            }

            // Read outside the kerb check, so outputs follow PulseManager's level even on frames
            // with no wheel on a kerb.
            var isPulsing = PulseManager.GetCurrentValue(data.TimeData);

            if(primaryHeaveChildOutput.IsActive)
            {
                var elevation = GetElevation(primaryHeaveChildOutput.AttachedGeometry, data, speedFactor, isPulsing);
                // Uses the opposite of the geometry's ideal pattern: LeftRight becomes Front2Rear,
                // anything else becomes LeftRight.
                var pattern = geometry.GetIdealHapticPattern() == HapticPattern.LeftRight ? HapticPattern.Front2Rear : HapticPattern.LeftRight;

                foreach (var component in geometry.GetHapticsFromCorners(pattern, elevation, 1, primaryHeaveChildOutput.OutputValue).ToList())
                {
                    yield return component;
                }
            }

            if (secondaryHeaveChildOutput.IsActive)
            {
                // Elevation comes from the secondary output's attached geometry, while the pattern
                // choice reads the geometry passed in.
                var elevation = GetElevation(secondaryHeaveChildOutput.AttachedGeometry, data, speedFactor, isPulsing);
                var pattern = geometry.GetIdealHapticPattern() == HapticPattern.LeftRight ? HapticPattern.Front2Rear : HapticPattern.LeftRight;

                foreach (var component in secondaryHeaveChildOutput.AttachedGeometry.GetHapticsFromCorners(pattern, elevation, 1, secondaryHeaveChildOutput.OutputValue).ToList())
                {
                    yield return component;
                }
           
            }


            if (beltChildOutput.IsActive)
            {
                // The same product of output value, pulse level and speed factor is given as both
                // raw and processed value, with no bounds.
                yield return new MotionEffectComponent(
                    beltChildOutput.MotionTarget,
                    MotionAxis.ExtraBeltTensionerCenterPercent,
                    beltChildOutput.OutputValue * isPulsing * speedFactor,
                    beltChildOutput.OutputValue*isPulsing*speedFactor,
                    true
                );
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(
                    beltChildOutput.MotionTarget,
                    MotionAxis.ExtraHeaveMm,
                    dedicatedHeaveChildOutput.OutputValue * isPulsing * speedFactor,
                    dedicatedHeaveChildOutput.OutputValue * isPulsing * speedFactor,
                    true
                );
            }
        }


        /// <summary>
        /// Fills four slots with isPulsing * speedFactor for wheels on a kerb, leaving others at 0;
        /// data.WheelsOnKerbs must have at least four entries.
        /// </summary>
        private static double[] GetElevation(IMotionGeometry geometry, IMotionInputData data, double speedFactor, double isPulsing)
        {
            double[] elevation;
            // For LeftRight geometry wheels 0 and 2 share slot 0 and wheels 1 and 3 share slot 1,
            // so slots 2 and 3 stay 0 and a slot gets the same value whether one or both wheels
            // are on a kerb.
            if (geometry.GetIdealHapticPattern() == HapticPattern.LeftRight)
            {
                elevation = new double[4];

                if (data.WheelsOnKerbs[0])
                {
                    elevation[0] = isPulsing * speedFactor;
                }
                if (data.WheelsOnKerbs[1])
                {
                    elevation[1] = isPulsing * speedFactor;
                }

                if (data.WheelsOnKerbs[2])
                {
                    elevation[0] = isPulsing * speedFactor;
                }

                if (data.WheelsOnKerbs[3])
                {
                    elevation[1] = isPulsing * speedFactor;
                }
            }
            else
            {
                elevation = new double[4];
                for (var i = 0; i < 4; i++)
                {
                    if (data.WheelsOnKerbs[i])
                    {
                        elevation[i] = isPulsing * speedFactor;
                    }
                }
            }

            return elevation;
        }


        public override bool IsAvailableOnCurrentGame(GameReaderCommon.Feedback.FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.WheelsOnKerbs;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry is not GenericGeometryNull;
        }
    }
}
