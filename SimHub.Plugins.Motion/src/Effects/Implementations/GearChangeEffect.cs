/*
 * Produces a short haptic pulse when the reported gear changes, and sends that one pulse to every
 * enabled child output: platform pitch, heave and surge, the dedicated axes and the belt
 * tensioner. GetMotionComponentsCore compares each frame's gear with the previous one and asks
 * PulseManager to schedule a ramp-up, hold and ramp-down envelope. It then samples that envelope
 * every frame and scales it for each output by the output's value and a speed-based boost.
 * LastGear and lastPulseStart carry state between frames, and ResetStatesCore clears only the
 * gear. Upgrade moves settings older than version 2 into the child outputs.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class GearChangeEffect : SimplePulseEffectBase<GearEffectSettings>
    {
        /// <summary>
        /// Each child output ties a motion target, category and unit to a capability lookup on the
        /// geometry. Its settings (enabled flag, output value, sign) decide whether
        /// GetMotionComponentsCore emits on that axis and how strongly.
        /// </summary>
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2d, ChildOutputCategory.Heave, UnitKind.Millimeters, 5d, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.HeaveMm));

        private readonly ChildOutput primaryPitchChildOutput = new GenericPlatformOutput("Main platform pitch pulse", MotionTarget.Primary, 50d, ChildOutputCategory.Pitch, UnitKind.CentiDegrees, 200d, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.PitchDegrees)).SetDirections("Forward", "Backward");
        
        private readonly ChildOutput primarySurgeChildOutput = new GenericPlatformOutput("Main platform surge pulse", MotionTarget.Primary, 2d, ChildOutputCategory.Surge, UnitKind.Degrees, 5d, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.SurgeMm)).SetDirections("Backward","Forward");

        private readonly ChildOutput secondaryHeaveChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2d, ChildOutputCategory.Heave, UnitKind.Millimeters, 5d, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.HeaveMm));

        private readonly ChildOutput secondaryPitchChildOutput = new GenericPlatformOutput("Secondary platform pitch pulse", MotionTarget.Secondary, 50d, ChildOutputCategory.Pitch, UnitKind.CentiDegrees, 200d, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.PitchDegrees)).SetDirections("Forward", "Backward");

        private readonly ChildOutput dedicatedSurgeChildOutput = new GenericPlatformOutput("Dedicated surge pulse", MotionTarget.Primary, 2d, ChildOutputCategory.DedicatedSurge, UnitKind.Millimeters, 10d, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraSurgeMm)).SetDirections("Backward", "Forward");

        private readonly ChildOutput dedicatedSurgeSecondaryChildOutput = new GenericPlatformOutput("Dedicated secondary surge pulse", MotionTarget.Primary, 2d, ChildOutputCategory.DedicatedSurgeSecondary, UnitKind.Millimeters, 10d, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraSurgeSecondaryMm)).SetDirections("Backward", "Forward");

        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10d, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30d, geometry => geometry.GetCapabilityBeltSingleOrDual());

        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2d, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, 5d, geometry => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));

        /// <summary>
        /// Left out of JSON and built as a new list on every read, so adding to or removing from
        /// the returned list does not change which outputs the effect drives.
        /// </summary>
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>
        { 
            primaryPitchChildOutput,
            primaryHeaveChildOutput,
            primarySurgeChildOutput,

            secondaryHeaveChildOutput,
            secondaryPitchChildOutput,
            
            dedicatedSurgeChildOutput,
            dedicatedSurgeSecondaryChildOutput,
            dedicatedHeaveChildOutput,

            beltChildOutput,
        };

        /// <summary>
        /// Time in milliseconds when the last pulse started, used to ignore gear changes that come
        /// within 200 ms of it.
        /// </summary>
        private double lastPulseStart = 0;
        /// <summary>
        /// Gear seen on the previous frame. It is null until a frame reports a gear, and again
        /// after a reset or a frame with no gear.
        /// </summary>
        private string LastGear;
        private PulseManager PulseManager = new PulseManager();

        /// <summary>
        /// Sets pulse timing defaults of 10 for ramp-up, 40 for the pulse and 300 for ramp-down, in
        /// whatever units the settings' duration getters use. RangeLabel shows the pulse duration
        /// as milliseconds.
        /// </summary>
        public GearChangeEffect() : base(2, "mm", 50)
        {
            Settings.AdvancedRampUpDuration = 10;
            Settings.AdvancedRampDownDuration = 300;
            Settings.AdvancedPulseDuration = 40;
        }
        protected override void Upgrade(GearEffectSettings settings)
        {
            // Runs once per settings object, because the version is set to 2 before migrating.
            if (settings.SettingsVersion < 2)
            {
                settings.SettingsVersion = 2;
                
                // Old settings chose between heave and pitch through PitchMode, so exactly one of
                // the two primary outputs ends up enabled. Heave takes the old MaxOutputRange as
                // its value.
                primaryHeaveChildOutput.ChildOuputSettings.IsEnabled = !settings.PitchMode;
                if (primaryHeaveChildOutput.ChildOuputSettings.IsEnabled) { 
                    primaryHeaveChildOutput.ChildOuputSettings.OutputValue = settings.MaxOutputRange;
                }
                
                primaryPitchChildOutput.ChildOuputSettings.IsEnabled = settings.PitchMode;
                if (primaryPitchChildOutput.ChildOuputSettings.IsEnabled)
                {
                    // Pitch gets no migrated value and is flagged with MigrationWarn instead.
                    primaryPitchChildOutput.ChildOuputSettings.MigrationWarn = true;
                }

                dedicatedSurgeChildOutput.ChildOuputSettings.IsEnabled = settings.DedicatedSurgeOutput;
                if (dedicatedSurgeChildOutput.ChildOuputSettings.IsEnabled)
                {
                    dedicatedSurgeChildOutput.ChildOuputSettings.OutputValue = settings.DedicatedSurgeMaxOutputRange;
                }
            }
        }
        protected override void InitSettings(GearEffectSettings initializedSettings)
        {
        }
        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // Marking the defaults as version 2 means Upgrade's `< 2` check skips them. PitchMode
            // is set after the base call so it overrides any value the base defaults set.
            Settings.SettingsVersion = 2;
            base.LoadDefaultSettingsInternal(targetGameFamily);
            Settings.PitchMode = true;
        }

        public override string RangeLabel => Settings.GetPulseDuration().ToString("0") + "ms pulse";

        public override string Name => "Gear change";

        public override string Description => "A short pulse during gear change";

        public override string Icon => "/SimHub.Plugins.Motion;component/Ressources/HPattern.png";

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";

        public override MotionCategory MotionCategory => MotionCategory.Haptic;

        public override string InformationText => "If you want to get the real surge spike of a gear change you can reduce/disable the gear shift filter below instead of using this effect.";

        /// <summary>
        /// Clearing LastGear means the first frame after a reset only records the current gear and
        /// cannot start a pulse.
        /// </summary>
        public override void ResetStatesCore()
        {
            LastGear = null;
        }

        public override System.Windows.Controls.Control SettingsControl => new GearHapticsEffectUI()
        {
            GearEffectSettings = new SettingAdapter<GearEffectSettings>(this)
        };

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, GearEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            // A pulse starts only when the previous and current gear are both known, they differ,
            // and more than 200 ms has passed since the last pulse start. Example: shifts at 1000
            // ms and 1150 ms give one pulse, because 150 is not over 200. A null gear in between
            // also suppresses the next change, since LastGear becomes null.
            if (LastGear != null && data.Gear != null && !string.Equals(data.Gear, LastGear) && (data.TimeData.TimeMs - this.lastPulseStart) > 200)
            {
                this.PulseManager.AddAvent(data.TimeData, (double)settings.GetRampUpDuration(), (double)settings.GetPulseDuration(), (double)settings.GetRampDownDuration(300));
                this.lastPulseStart = data.TimeData.TimeMs;
            }
            // Updated on every frame, including to null, so each comparison is against the frame
            // just before.
            LastGear = data.Gear;

            // Despite its name, this sample is the shared pulse value for every output below. It
            // is read every frame, so a pulse scheduled once plays out over the frames that
            // follow.
            double heave = this.PulseManager.GetCurrentValue(data.TimeData);

            // Speed-dependent multiplier applied to every output's scaled value.
            double boost = settings.GetBoost(data.GroundSpeed);
            
            if (primaryPitchChildOutput.IsActive)
            {
                // Pitch OutputValue is in centidegrees while the axis is in degrees, so it is
                // divided by 100. An output value of 200 gives 2 degrees at full pulse, before
                // boost. Sign sets the direction chosen in the UI.
                yield return new MotionEffectComponent(primaryPitchChildOutput.MotionTarget, MotionAxis.PitchDegrees, primaryPitchChildOutput.Sign * heave, primaryPitchChildOutput.Sign * heave * (double)(primaryPitchChildOutput.OutputValue / 100d) * boost);
            }

            if (primaryHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(primaryHeaveChildOutput.MotionTarget, MotionAxis.HeaveMm, heave, heave * primaryHeaveChildOutput.OutputValue * boost);
            }


            if (primarySurgeChildOutput.IsActive)
            {
                // The surge outputs, like the dedicated surge outputs below, use the negated pulse
                // value.
                yield return new MotionEffectComponent(primarySurgeChildOutput.MotionTarget, MotionAxis.SurgeMm, primarySurgeChildOutput.Sign * -heave, -heave * primarySurgeChildOutput.OutputValue * boost);
            }
            
            if (secondaryPitchChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(secondaryPitchChildOutput.MotionTarget, MotionAxis.PitchDegrees, secondaryPitchChildOutput.Sign * heave, (double)(secondaryPitchChildOutput.Sign * heave * secondaryPitchChildOutput.OutputValue / 100d) * boost);
            }

            if (secondaryHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(secondaryHeaveChildOutput.MotionTarget, MotionAxis.HeaveMm, heave, heave * secondaryHeaveChildOutput.OutputValue * boost);
            }

            if (dedicatedSurgeChildOutput.IsActive)
            {
                // For the dedicated surge axes, Sign is applied to both the raw value and the
                // scaled value.
                yield return new MotionEffectComponent(dedicatedSurgeChildOutput.MotionTarget, MotionAxis.ExtraSurgeMm, dedicatedSurgeChildOutput.Sign * -heave, (double)(dedicatedSurgeChildOutput.Sign * -heave) * dedicatedSurgeChildOutput.OutputValue * boost);
            }

            if (dedicatedSurgeSecondaryChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedSurgeSecondaryChildOutput.MotionTarget, MotionAxis.ExtraSurgeSecondaryMm, dedicatedSurgeSecondaryChildOutput.Sign * -heave, (double)(dedicatedSurgeSecondaryChildOutput.Sign * -heave) * dedicatedSurgeSecondaryChildOutput.OutputValue * boost);
            }

            if (beltChildOutput.IsActive)
            {
                // The belt tensioner gets the unsigned pulse as a percentage, scaled by its output
                // value and boost.
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, heave, heave * beltChildOutput.OutputValue * boost);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, heave, heave * dedicatedHeaveChildOutput.OutputValue * boost);
            }
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Offered only when the game reports gear telemetry.
            return feedbackCapabilities.Gear;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Any geometry except the null geometry can run this effect.
            return geometry is not GenericGeometryNull;
        }
    }
}
