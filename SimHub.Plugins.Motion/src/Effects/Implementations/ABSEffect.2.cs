/*
 * Turns the game's ABS flag into short haptic pulses on the motion platform, the seat belt
 * tensioner and a dedicated heave axis. When ABS is active and enough time has passed since the
 * last trigger, GetMotionComponentsCore queues a ramp-up, hold and ramp-down event in the shared
 * pulse manager and records the trigger time. It then reads the manager's current value every
 * frame and sends it to each active child output, scaled by that output's value and a speed boost.
 * Upgrade and LoadDefaultSettingsInternal keep the settings at version 2, enabling the main heave
 * output for settings from before that version.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class ABSEffect : SimplePulseEffectWithSpeedBoost
    {
        /// <summary>
        /// The pulse manager is created once per effect and kept across frames, so pulses queued on
        /// earlier frames keep ramping down after ABS turns off; MaxEvents is set to 3 here.
        /// </summary>
        PulseManager pulseManager = new PulseManager
        {
            MaxEvents = 3
        };

        /// <summary>
        /// Time in milliseconds of the last ABS trigger; starting at 0 lets the first ABS frame
        /// fire once the clock exceeds twice the minimum collect duration.
        /// </summary>
        private double lastEnabled = 0;
        private double lastPulseStart;

        /// <summary>
        /// A new list is built on each read, always listing primary, secondary, dedicated heave and
        /// belt outputs in that order.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>()
        {
            primaryHeaveChildOutput,
            secondaryHeaveChildOutput,
            dedicatedHeaveChildOutput,
            beltChildOutput
        };

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            base.LoadDefaultSettingsInternal(targetGameFamily);
            // Marking fresh defaults as version 2 keeps Upgrade from rewriting the main heave
            // output on a new profile.
            Settings.SettingsVersion = 2;
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";

        public ABSEffect() : base(2, "mm", 20)
        {
            // Defaults give a quick 5 ms attack and a longer 100 ms release at half gain.
            Settings.Gain = 50;
            Settings.AdvancedRampUpDuration = 5;
            Settings.AdvancedRampDownDuration = 100;
        }



        /// <summary>
        /// Arguments are name, target platform, default output value (2 mm), category, unit, slider
        /// maximum (5) and the geometry check that decides whether the output is offered.
        /// </summary>
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2d, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2d, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));
        private readonly ChildOutput secondaryHeaveChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2d, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, geometry => geometry.GetCapabilityCornerHaptic());
        /// <summary>
        /// The belt output works in percent, defaulting to 10 with a slider maximum of 30.
        /// </summary>
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, geometry => geometry.GetCapabilityBeltSingleOrDual());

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

        protected override void Upgrade(SimplePulseEffectSettingsWithSpeedBoost settings)
        {
            // Settings older than version 2 get the main heave output switched on and seeded with
            // the old MaxOutputRange.
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;
                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = true;
                primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
            }
        }


        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SimplePulseEffectSettingsWithSpeedBoost settings, AxisCapabilities axisCapabilities)
        {
            int frameRate = 30;
            double elevationFactor = 1;

            // 1000 / frameRate is integer division, giving 33, so the window never drops below 33
            // ms; with a high duration of 50 ms it is 60 ms.
            double minCollectDuration = Math.Max(settings.GetHighDuration() + 10, 1000 / frameRate);

            // A new pulse needs a gap of more than twice the window since the last trigger, so
            // with a 60 ms window ABS held on fires roughly every 120 ms rather than every frame.
            if (data.ABSActive && (data.TimeData.TimeMs - lastEnabled) > minCollectDuration * 2)
            {
                pulseManager.AddAvent(data.TimeData, settings.GetRampUpDuration(), settings.GetPulseDuration(), settings.GetRampDownDuration(300));
                lastEnabled = data.TimeData.TimeMs;
            }

            var value = pulseManager.GetCurrentValue(data.TimeData);
            // elevationFactor is 1, so the elevation equals the pulse value.
            var elevation = elevationFactor * value;

            var boost = (double)settings.GetBoost(data.GroundSpeed);

            if (primaryHeaveChildOutput.IsActive)
            {
                // The main and secondary platforms are pulsed only at the two front corners, each
                // with the same amplitude.
                yield return new MotionEffectComponent(primaryHeaveChildOutput.MotionTarget, MotionAxis.CornerFrontLeftMm, value, (elevation * primaryHeaveChildOutput.OutputValue) * boost);
                yield return new MotionEffectComponent(primaryHeaveChildOutput.MotionTarget, MotionAxis.CornerFrontRightMm, value, (elevation * primaryHeaveChildOutput.OutputValue) * boost);
            }

            if (secondaryHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(secondaryHeaveChildOutput.MotionTarget, MotionAxis.CornerFrontLeftMm, value, elevation * secondaryHeaveChildOutput.OutputValue * boost);
                yield return new MotionEffectComponent(secondaryHeaveChildOutput.MotionTarget, MotionAxis.CornerFrontRightMm, value, elevation * secondaryHeaveChildOutput.OutputValue * boost);
            }

            if (beltChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, value, elevation * beltChildOutput.OutputValue * boost);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, value, elevation * dedicatedHeaveChildOutput.OutputValue * boost);
            }

        }

        /// <summary>
        /// Offered only for games that report ABS activity.
        /// </summary>
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.ABSActive;

        /// <summary>
        /// Needs corner haptic capability on the platform.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) => geometry.GetCapabilityCornerHaptic();


    }
}
