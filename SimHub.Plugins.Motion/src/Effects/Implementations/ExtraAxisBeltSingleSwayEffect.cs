/*
 * Drives one centred belt-tensioner axis from the belt sway acceleration. On each call,
 * GetMotionComponentsCore builds fresh bounds from the settings and the axis capabilities. It lets
 * DynamicRangeCompressionHelper adjust those bounds using the raw sway value and the time data,
 * then yields one component. The effect is offered only when the game reports sway and the
 * geometry exposes the centre belt axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class ExtraAxisBeltSingleSwayEffect : MotionEffectBase<ExtraAxisBeltSingleSwayEffectSettings>,
        IDynamicRangeCompressionEffect
    {
        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/SeatBelt.png";

        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new();

        /// <summary>
        /// Constructor defaults are a gain of 75 and a scaling range that pairs an input of 20 with
        /// an output of 100. InitSettings declares the axis units as metres per second squared.
        /// </summary>
        public ExtraAxisBeltSingleSwayEffect()
        {
            Settings.Gain = 75;
            Settings.ScalingRange.Output = 100;
            Settings.ScalingRange.Input = 20;
        }

        protected override void InitSettings(ExtraAxisBeltSingleSwayEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.ExtraBeltTensionerCenterPercent,UnitKind.MetersPerSecondsSquared);
        }

        /// <summary>
        /// Dynamic range compression is on by default for every game family; no family-specific
        /// override exists here.
        /// </summary>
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
            ExtraAxisBeltSingleSwayEffectSettings settings,
            AxisCapabilities axisCapabilities)
        {
            // Bounds are rebuilt from settings on every call, so the compressed result replaces
            // them rather than building on the previous call's output.
            var bounds = settings.GetBounds(axisCapabilities);
            
             bounds = DynamicRangeCompressionHelper.Compute(settings, data.BeltAccelerationSway, data.TimeData,bounds);

            // The signed sway is the first value and its absolute value the second, so equal left
            // and right accelerations give the same second value; for example, -3 and 3 both give
            // 3.
            yield return new MotionEffectComponent(
                MotionTarget,
                MotionAxis.ExtraBeltTensionerCenterPercent,
                data.BeltAccelerationSway, Math.Abs(data.BeltAccelerationSway), 
                bounds, true, false);
        }

        public override string RangeLabel => Settings.GetRangeLabel();

        public override System.Windows.Controls.Control SettingsControl
        {
            get
            {
                return new ExtraAxisBeltEffectSettingsUI
                {
                    BeltEffectSettings = new SettingAdapter<BeltEffectSettings>(this)
                };
            }
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Sway;
        }
        /// <summary>
        /// A null geometry or a null axis list makes the chain yield null, which is not equal to
        /// true, so the effect reports unavailable.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry?.GetInputMotionAxis()?.Any(i => 
                i == MotionAxis.ExtraBeltTensionerCenterPercent) == true;
        }
    }
}
