/*
 * Plays a short pulse when the count of landing gears touching ground goes up, and sends it to up
 * to four outputs: primary heave, secondary heave, belt tensioner and dedicated heave. On each
 * frame, GetMotionComponentsCore compares the game's ground contact count with the count from the
 * previous frame. On a rise, it queues a ramp-up, hold and ramp-down event in PulseManager, with
 * at least 200 time units between pulse starts. The current pulse value is then sampled every
 * frame. For each active output, that value is scaled by the output's setting and a ground-speed
 * boost. ResetStatesCore clears the stored count, so the first frame after a reset only records
 * the count and cannot fire.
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
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    class FlightTouchdownHapticsEffect : SimplePulseEffectWithSpeedBoost
    {
        //=================================================================================================
        private readonly ChildOutput primaryHeaveChildOutput = new GenericPlatformOutput("Main platform heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, (geometry) => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput secondaryChildOutput = new GenericPlatformOutput("Secondary platform heave pulse", MotionTarget.Secondary, 2, ChildOutputCategory.Heave, UnitKind.Millimeters, 5, (geometry) => geometry.GetCapabilityCornerHaptic());
        private readonly ChildOutput dedicatedHeaveChildOutput = new GenericPlatformOutput("Dedicated heave pulse", MotionTarget.Primary, 2, ChildOutputCategory.DecicatedHeave, UnitKind.Millimeters, maxOutput: 5, (geometry) => geometry.GetCapabilityNoConversionsAxis(MotionAxis.ExtraHeaveMm));
        private readonly ChildOutput beltChildOutput = new GenericPlatformOutput("Belt pulse", MotionTarget.Primary, 10, ChildOutputCategory.BeltTensionner, UnitKind.Percent, 30, (geometry) => geometry.GetCapabilityBeltSingleOrDual());
        private double lastPulseStart = 0;

        //=================================================================================================
        public FlightTouchdownHapticsEffect() : base(2, "mm", 50)
        {
            // Defaults use the advanced pulse shape: a quick 10 rise, an 80 hold and a long 400
            // decay, so a touchdown feels like a sharp hit that fades out.
            Settings.AdvancedRampUpDuration = 10;
            Settings.AdvancedRampDownDuration = 400;
            Settings.AdvancedPulseDuration = 80;
            Settings.UseAdvancedShape = true;
        }

        /// <summary>
        /// Left empty: the constructor sets the pulse shape instead.
        /// </summary>
        protected override void InitSettings(SimplePulseEffectSettingsWithSpeedBoost initializedSettings)
        {
        }

        //=================================================================================================
        public override string Name => "Touch down";
        public override string Description => "A short heave pulse when one or more landing gears are touching ground"; 
        public override string Icon => "/" + PluginSystemMotion.Manifest.AssemblyName + ";component/Ressources/WheelImpact.png"; 
        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionHaptics.png";
        public override MotionCategory MotionCategory => MotionCategory.Haptic; 

        //=================================================================================================
        public override void ResetStatesCore()
        {
            // Null, not zero, so the next frame stores the current count without comparing; an
            // aircraft already on the ground after a reset does not produce a pulse.
            lastImpactCount = null;
        }
        PulseManager PulseManager = new PulseManager();
        /// <summary>
        /// Starts at 0, so if the first frame after construction already has contacts, the count
        /// rises from 0 and a pulse fires.
        /// </summary>
        int? lastImpactCount = 0;

        //=================================================================================================
        [JsonIgnore]
        public override IList<ChildOutput> ChildOutputs => new List<ChildOutput>()
        {
            primaryHeaveChildOutput, 
            secondaryChildOutput,
            dedicatedHeaveChildOutput,
            beltChildOutput
        };

        //=================================================================================================
        protected override void Upgrade(SimplePulseEffectSettingsWithSpeedBoost settings)
        {
            // Settings saved before version 2 have no child output settings. The primary heave
            // output is turned on and takes the old MaxOutputRange as its strength, so older
            // setups keep their pulse size.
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
            // Fresh defaults are stamped with version 2 straight away, so Upgrade never copies
            // MaxOutputRange over the child output defaults.
            Settings.SettingsVersion = 2;
        }

        //=================================================================================================
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SimplePulseEffectSettingsWithSpeedBoost settings, AxisCapabilities axisCapabilities)
        {
            if(lastImpactCount != null && data.FlightGroundContactsCount > lastImpactCount && data.TimeData.TimeMs - lastPulseStart > 200)
            {
                // The three phase lengths come from the settings getters; ramp-down passes 300 as
                // its argument.
                PulseManager.AddAvent(data.TimeData, settings.GetRampUpDuration(null), settings.GetPulseDuration(null), settings.GetRampDownDuration(300));
                // The 200 gap is measured from when a pulse started, not from when it ended.
                lastPulseStart = data.TimeData.TimeMs;           
            }
            // Updated on every frame, whether or not a pulse fired.
            lastImpactCount = data.FlightGroundContactsCount;

            // Sampled on every frame, so a queued pulse keeps shaping the output after the contact
            // count stops changing.
            double heave = PulseManager.GetCurrentValue(data.TimeData);

            var boost = settings.GetBoost(data.GroundSpeed); 

            // Every output gets the same unscaled heave as its input value. The output value is
            // heave × OutputValue × boost; for example, heave 0.5, OutputValue 2 and boost 1 give
            // 1 mm.
            if (primaryHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(primaryHeaveChildOutput.MotionTarget, MotionAxis.HeaveMm, heave,
                    heave * primaryHeaveChildOutput.OutputValue * boost, false);
            }
            
            if (secondaryChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(secondaryChildOutput.MotionTarget, MotionAxis.HeaveMm, heave,
                    heave * secondaryChildOutput.OutputValue * boost, false);
            }

            if (beltChildOutput.IsActive)
            {
                // The belt output has the same shape, but its OutputValue is a percentage of
                // tensioner travel rather than millimetres.
                yield return new MotionEffectComponent(beltChildOutput.MotionTarget, MotionAxis.ExtraBeltTensionerCenterPercent, heave,
                    heave * beltChildOutput.OutputValue * boost, false);
            }

            if (dedicatedHeaveChildOutput.IsActive)
            {
                yield return new MotionEffectComponent(dedicatedHeaveChildOutput.MotionTarget, MotionAxis.ExtraHeaveMm, heave,
                    heave * dedicatedHeaveChildOutput.OutputValue * boost, false);
            }
        }

        /// <summary>
        /// Offered only for games that report a ground contact count.
        /// </summary>
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.FlightGroundContactsCount;
        /// <summary>
        /// Hidden when no motion geometry is configured.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) => geometry is not GenericGeometryNull;
    }
}
