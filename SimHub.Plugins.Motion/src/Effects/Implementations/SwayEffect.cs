/*
 * Maps left/right (sway) acceleration to a roll axis on the primary motion platform. Each frame
 * the sway acceleration is negated unless outward forces are enabled. It is then washed out
 * against bounds built from the settings and the axis capabilities. The dynamic range compression
 * helper recomputes those bounds before one component is yielded. A SwayHelper receives the game's
 * feedback capabilities, and a synced parent SwayEffect supplies the perceptual forces setting and
 * the input range.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.Helpers;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class SwayEffect : SimpleRangeEffect<SwayEffectSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        public SwayHelper SwayHelper { get; } = new SwayHelper();
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        public override void UpdateCurrentGameOptions(FeedbackCapabilities feedbackCapabilities)
        {
            // Game options are forwarded only to SwayHelper.
            SwayHelper.UpdateCurrentGameOptions(feedbackCapabilities);
        }

        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            Settings.PerceptualForces = (parentEffect as SwayEffect).Settings.PerceptualForces;
            Settings.CopyInputRangeFrom((parentEffect as SwayEffect).Settings);
        }

        public override System.Type GetSyncParentEffectType()
        {
            return null;
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.EnableDynamicRangeCompression = true;
            // Flight games get heavier smoothing, 70 instead of the constructor's 50, and no
            // acceleration filter.
            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.Smoothing = 70;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public SwayEffect()
        {
            Settings.Smoothing = 50;
        }

        /// <summary>
        /// Each read builds a new control bound to this effect, with a settings adapter and the
        /// outward and inward labels.
        /// </summary>
        public override Control SettingsControl => new SwayEffectUI() { SimpleRangeEffect = this, SwayEffectSettings = new SettingAdapter<SwayEffectSettings>(this), OutwardLabel = "Lean outward when cornering", InwardLabel = "Lean inward when cornering" };

        protected override void InitSettings(SwayEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(GetRollAxis(), UnitKind.MetersPerSecondsSquared);
        }

        public override string Name => "Sway to roll";

        public override string Description => "Left/Right acceleration to roll";

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        public override string Icon => SwitchIcon("Sway.png", "FlightSway.png");

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SwayEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            double value = data.AccelerationSway;
            // With OutwardForces off the sign flips, so 3 m/s² becomes -3 before washout.
            if (!settings.OutwardForces)
            {
                value = -value;
            }

            var bounds = settings.GetBounds(axisCapabilities);


            // Washout runs before compression so the helper sees the signed, washed-out value.
            value = washout.Process(settings, value, bounds);
            bounds = this.DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);
            // The unflipped acceleration is passed as the raw input next to the processed value.
            // The last flag is always false here, unlike the surge effect.
            yield return new MotionEffectComponent(MotionTarget, GetRollAxis(), data.AccelerationSway, value, bounds, true, false);
        }

        /// <summary>
        /// Virtual so a derived effect can use another axis. InitSettings calls it too, so the
        /// units match the output axis.
        /// </summary>
        protected virtual MotionAxis GetRollAxis()
        {
            return MotionAxis.RollDegrees;
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Only the game's sway capability decides availability.
            return feedbackCapabilities.Sway;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry is not GenericGeometryNull;
        }
    }
}
