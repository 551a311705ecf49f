/*
 * Maps the game's front/rear (surge) acceleration to a pitch axis on the primary motion platform.
 * Each frame, GetMotionComponentsCore reads the surge acceleration and builds the axis bounds from
 * the settings and the axis capabilities. It runs the value through the washout stage, lets the
 * dynamic range compression helper recompute the bounds from that result, and yields one
 * component. The same pitch axis is used for setting units and for output.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class SurgeEffect : MotionEffectBase<SurgeEffectSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            Settings.CopyInputRangeFrom((parentEffect as SurgeEffect).Settings);
        }

        public override System.Type GetSyncParentEffectType()
        {
            return null;
        }

        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        public SurgeEffect()
        {
        }

        protected override void InitSettings(SurgeEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(GetPitchAxis(), UnitKind.MetersPerSecondsSquared);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // Defaults are the acceleration filter on, smoothing 50 and compression on. The Flight
            // check comes after these so it can switch the filter back off for flight games.
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 4;
            Settings.Smoothing = 50.0;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        #region ITunableEffect Impl

        public override string Name => "Surge to pitch";
        public override string Description => "Front/Rear acceleration and braking to pitch";

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        public override string Icon => SwitchIcon("Surge.png", "FlightSurge.png");

        /// <summary>
        /// A new settings control is built on every read of this property, bound to this effect
        /// instance.
        /// </summary>
        public override Control SettingsControl => new SurgeEffectUI() { Effect = this };

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SurgeEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            double value = data.AccelerationSurge;
            var bounds = settings.GetBounds(axisCapabilities);

            // Washout runs first so the compression helper gets the washed-out value rather than
            // raw acceleration. The helper also receives the frame time data.
            value = washout.Process(settings, value, bounds);
            bounds = this.DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);

            // Both the raw surge acceleration and the processed value are passed. The last flag is
            // the inverse of ForwardWhenBraking, so that setting decides it.
            yield return new MotionEffectComponent(MotionTarget, GetPitchAxis(), data.AccelerationSurge, value, bounds, true, !settings.ForwardWhenBraking);
        }

        /// <summary>
        /// Virtual so a derived effect can target another axis. InitSettings and the yielded
        /// component both call it, which keeps the units and the output on the same axis.
        /// </summary>
        protected virtual MotionAxis GetPitchAxis()
        {
            return MotionAxis.PitchDegrees;
        }

        public override string RangeLabel => Settings.GetRangeLabel();

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Surge;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Any geometry except the null geometry supports this effect.
            return geometry is not GenericGeometryNull;
        }

        #endregion
    }
}
