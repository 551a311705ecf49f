/*
 * Produces a short pulse on the motion outputs when a flight sim reports more landing-gear ground
 * contacts than on the previous frame. Each frame, GetMotionComponentsCore compares the contact
 * count with the one stored from the previous frame. On a rise, it queues a ramp-up, hold and
 * ramp-down event in a PulseManager, then reads the pulse's current value. That value is scaled by
 * each child output's OutputValue and by a ground-speed boost, then emitted for every active child
 * output on that output's own axis. ResetStatesCore clears the stored count, and Upgrade moves
 * older settings onto the primary heave child output.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class FlightTouchdownHapticsEffect : SimplePulseEffectWithSpeedBoost
    {
        /// <summary>
        /// Heave pulse on the main platform; its capability check asks the geometry for corner
        /// haptic support, as the secondary output does too.
        /// </summary>
        readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput(
            "Main platform heave pulse",
            MotionTarget.Primary,
            2.0,
            ChildOutputCategory.Heave,
            UnitKind.Millimeters,
            5.0,
            geometry => geometry.GetCapabilityCornerHaptic());

        /// <summary>
        /// The same heave pulse sent to the secondary platform target.
        /// </summary>
        readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput(
            "Secondary platform heave pulse",
            MotionTarget.Secondary,
            2.0,
            ChildOutputCategory.Heave,
            UnitKind.Millimeters,
            5.0,
            geometry => geometry.GetCapabilityCornerHaptic());

        /// <summary>
        /// Pulse on the separate extra heave axis; its capability check asks the geometry for
        /// ExtraHeaveMm without conversions.
        /// </summary>
        readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput(
            "Dedicated heave pulse",
            MotionTarget.Primary,
            2.0,
            ChildOutputCategory.DecicatedHeave,
            UnitKind.Millimeters,
            5.0,
            geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));

        /// <summary>
        /// Pitch pulse set in centidegrees; GetMotionComponentsCore divides its OutputValue by 100
        /// before sending it on the ExtraPitchDegrees axis.
        /// </summary>
        readonly ChildOutput dedicatedPitchChildOutput = new GenericPlatformOutput(
            "Dedicated pitch pulse",
            MotionTarget.Primary,
            50.0,
            ChildOutputCategory.DedicatedPitch,
            UnitKind.CentiDegrees,
            200.0,
            geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraPitchDegrees));

        /// <summary>
        /// Belt tensioner pulse in percent, checked against the geometry's single or dual belt
        /// capability.
        /// </summary>
        readonly ChildOutput beltChildOutput = new GenericPlatformOutput(
            "Belt pulse",
            MotionTarget.Primary,
            10.0,
            ChildOutputCategory.BeltTensionner,
            UnitKind.Percent,
            30.0,
            geometry => geometry.GetCapabilityBeltSingleOrDual());

        public FlightTouchdownHapticsEffect()
          :base(2, "mm", 50)
        {
            // Default envelope: a quick ramp up (10), a short hold (80) and a long ramp down
            // (400), with the advanced shape enabled.
            Settings.AdvancedRampUpDuration = 10;
            Settings.AdvancedRampDownDuration = 400;
            Settings.AdvancedPulseDuration = 80;
            Settings.UseAdvancedShape = true;
        }

        protected override void InitSettings(SimplePulseEffectSettingsWithSpeedBoost initializedSettings)
        {
        }

        public override string Name
        {
            get
            {
                return "Touch down";
            }
        }

        public override string Description
        {
            get
            {
                return "A short heave pulse when one or more landing gears are touching ground";
            }
        }

        public override string Icon
        {
            get
            {
                return "/SimHub.Plugins.Motion;component/Ressources/WheelImpact.png";
            }
        }

        public override string AxisIcon
        {
            get
            {
                return "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";
            }
        }

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        PulseManager PulseManager = new PulseManager();
        /// <summary>
        /// Ground contact count seen on the previous frame. Null after a reset, so the first frame
        /// afterwards only records the count and gears already on the ground do not fire a pulse.
        /// </summary>
        int? lastImpactCount = 0;

        public override void ResetStatesCore()
        {
            lastImpactCount = null;
        }

        /// <summary>
        /// Time in ms when the last pulse was queued, used to keep pulse starts more than 200 ms
        /// apart.
        /// </summary>
        double lastPulseStart;

        /// <summary>
        /// JsonIgnore keeps this computed list out of serialization; a new list of the five outputs
        /// is built on every access.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>
        {
            primaryHeaveChildOutput,
            secondaryChildOutput,
            dedicatedHeaveChildOutput,
            dedicatedPitchChildOutput,
            beltChildOutput,
        };

        /// <summary>
        /// Settings saved before version 2 are carried over: the primary heave output is enabled
        /// and takes the old MaxOutputRange as its value, and the version is raised so this block
        /// runs once.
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

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Fresh defaults are marked as version 2 after the base load, so the version check in
            // Upgrade does not apply to them.
            Settings.SettingsVersion = 2;
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SimplePulseEffectSettingsWithSpeedBoost settings, AxisCapabilities axisCapabilities)
        {
            // A pulse fires only when the contact count rose since the last frame and more than
            // 200 ms have passed since the last pulse start. Example: a first gear touches at 1000
            // ms (pulse), a second at 1150 ms (skipped, only 150 ms later), a third at 1250 ms
            // (pulse, since the count rose again and 250 ms have passed).
            if (lastImpactCount.HasValue && data.FlightGroundContactsCount > lastImpactCount &&
                data.TimeData.TimeMs - lastPulseStart > 200)
            {
                PulseManager.AddAvent(data.TimeData, settings.GetRampUpDuration(), settings.GetPulseDuration(), settings.GetRampDownDuration(300));
                lastPulseStart = data.TimeData.TimeMs;
            }

            // Stored on every frame, even when no pulse fires, so a rise that lands inside the 200
            // ms window is consumed and not retried on a later frame.
            lastImpactCount = data.FlightGroundContactsCount;

            // Current envelope value of the queued pulses, shared by every output below.
            var heave = PulseManager.GetCurrentValue(data.TimeData);
            double boost = settings.GetBoost(data.GroundSpeed);


            if (primaryHeaveChildOutput.IsActive)
            {
                // Each component carries the raw envelope value and the scaled output; for
                // example, heave 0.5, OutputValue 2 and boost 1 give 1 on HeaveMm.
                yield return new MotionEffectComponent(primaryHeaveChildOutput.MotionTarget, MotionAxis.HeaveMm, heave, heave * primaryHeaveChildOutput.OutputValue * boost);
            }

            if (secondaryChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(secondaryChildOutput.MotionTarget, MotionAxis.HeaveMm, heave, heave * secondaryChildOutput.OutputValue * boost);
            }

            if (beltChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, heave, heave * beltChildOutput.OutputValue * boost);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, heave, heave * dedicatedHeaveChildOutput.OutputValue * boost);
            }

            if (dedicatedPitchChildOutput.IsActive)
            {
                // OutputValue is in centidegrees, so dividing by 100 gives degrees: a value of 50
                // at full envelope and boost 1 gives 0.5 degrees.
                yield return new MotionEffectComponent(dedicatedPitchChildOutput.MotionTarget, MotionAxis.ExtraPitchDegrees, heave, heave * dedicatedPitchChildOutput.OutputValue / 100 * boost);
            }
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Offered only for games that report a ground contact count.
            return feedbackCapabilities.FlightGroundContactsCount;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Any geometry except the null geometry can host this effect.
            return !(geometry is GenericGeometryNull);
        }
    }
}
