/*
 * Splits belt sway acceleration across separate left and right tensioner axes. Each call builds
 * bounds from the settings and passes them through dynamic range compression, using the raw sway
 * value. It then sends the negated sway to the left axis and the raw sway to the right axis
 * through the settings' WithNegativeTorque expansion, yielding every component it returns, left
 * side first. Game options are forwarded to the SwayHelper. Availability needs the game's sway
 * channel and at least one of the two belt axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.Helpers;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class ExtraAxisBeltSwayEffect : MotionEffectBase<ExtraAxisBeltSwayEffectSettings>,
        IDynamicRangeCompressionEffect
    {

        /// <summary>
        /// Forwards the game's capabilities to the SwayHelper instance owned by this effect.
        /// </summary>
        public override void UpdateCurrentGameOptions(FeedbackCapabilities feedbackCapabilities)
        {
            SwayHelper.UpdateCurrentGameOptions(feedbackCapabilities);
        }

        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/SeatBelt.png";

        public SwayHelper SwayHelper { get; } = new();
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new();

        /// <summary>
        /// Same defaults as the single-axis sway effect, plus negative torque set to Limited at 15
        /// percent.
        /// </summary>
        public ExtraAxisBeltSwayEffect()
        {
            Settings.Gain = 75;
            Settings.NegativeTorqueLimitPercent = 15;
            Settings.NegativeTorqueMode = NegativeTorqueMode.Limited;
            Settings.ScalingRange.Output = 100;
            Settings.ScalingRange.Input = 20;
        }

        protected override void InitSettings(ExtraAxisBeltSwayEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.ExtraBeltTensionerCenterPercent,UnitKind.MetersPerSecondsSquared);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.EnableDynamicRangeCompression = true;
        }

        public override string Name => "Sway";

        public override string AxisNamePrefix => "Belt Axis";

        public override string Description => "Left/Right acceleration";
        public override MotionCategory MotionCategory => MotionCategory.BeltTensioner;

        public override string Icon => SwitchIcon("Sway.png", "FlightSway.png");

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(
            IMotionGeometry geometry,
            IMotionInputData data,
            ExtraAxisBeltSwayEffectSettings settings,
            AxisCapabilities axisCapabilities)
        {
            // The left value is the negation of the right, so any nonzero sway gives one positive
            // side and one negative side; a sway of 2 gives left -2 and right 2.
            var left = -data.BeltAccelerationSway;
            var right = data.BeltAccelerationSway;

            var bounds = settings.GetBounds(axisCapabilities);

             // Compression is computed once from the raw sway, and the resulting bounds are shared
             // by both sides.
             bounds = DynamicRangeCompressionHelper.Compute(settings, data.BeltAccelerationSway, data.TimeData,bounds);

             // WithNegativeTorque may return any number of components per side; they are passed
             // through unchanged and in order.
             foreach (var comp in settings.WithNegativeTorque(
                MotionTarget,
                bounds,
                left,
                MotionAxis.ExtraBeltTensionerLeftPercent))
            {
                yield return comp;
            }

            foreach (var comp in settings.WithNegativeTorque(
                MotionTarget,
                bounds,
                right,
                MotionAxis.ExtraBeltTensionerRightPercent))
            {
                yield return comp;
            }
        }

        public override string RangeLabel => Settings.GetRangeLabel();

        public override System.Windows.Controls.Control SettingsControl
        {
            get
            {
                return new ExtraAxisBeltSymmetricalEffectSettingsUI
                {
                    BeltSymmetricalEffectSettings = new SettingAdapter<BeltSymmetricalEffectSettings>(this)
                };
            }
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Sway;
        }
        /// <summary>
        /// True if either belt axis exists. The front/rear traction-loss effects instead require
        /// both of their axes. Null geometry gives false.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry?.GetInputMotionAxis()?.Any(i =>
                       i == MotionAxis.ExtraBeltTensionerLeftPercent) == true  ||
                   geometry?.GetInputMotionAxis()?.Any(i => 
                       i == MotionAxis.ExtraBeltTensionerRightPercent) == true;
        }
    }
}
