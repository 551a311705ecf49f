/*
 * Turns the game's longitudinal acceleration into a surge displacement for a six-DOF platform.
 * Each frame, GetMotionComponentsCore takes the surge acceleration through the base class washout,
 * using bounds from the settings. The dynamic range compression helper then recomputes those
 * bounds from the washed-out value and the frame's time data, and one clamped SurgeMm component is
 * yielded. With parent sync on, which the defaults turn on, the input range is copied from the
 * SurgeEffect settings.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class Surge6DofsEffect : MotionEffectBase<Surge6DofsEffectSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        public override Type GetSyncParentEffectType() => typeof(SurgeEffect);

        /// <summary>
        /// The parent passed in corresponds to GetSyncParentEffectType, a SurgeEffect. Only its
        /// input range is copied, so filter, smoothing and output settings stay this effect's own.
        /// </summary>
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            Settings.CopyInputRangeFrom((parentEffect as SurgeEffect).Settings);
        }

        public IMotionEffect ParentEffectBase => ParentEffect;


        /// <summary>
        /// Keeps compression state across frames; GetMotionComponentsCore calls Compute on it every
        /// frame to replace the bounds taken from settings.
        /// </summary>
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();


        public Surge6DofsEffect()
        {
        }

        protected override void InitSettings(Surge6DofsEffectSettings initializedSettings)
        {
            // Marks the SurgeMm axis input as an acceleration in metres per second squared.
            initializedSettings.SetMotionUnits(MotionAxis.SurgeMm, UnitKind.MetersPerSecondsSquared);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 4;
            Settings.Smoothing = 50;
            Settings.EnableDynamicRangeCompression = true;
            // Flight games keep the other defaults but have the acceleration filter switched back
            // off.
            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.AccelerationFilter.Enabled = false;
            }
            SyncWithParentEffect = true;
        }

        public override string Name => "Surge";
        public override string Description => "Front/Rear acceleration and braking to surge";
        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;
        public override string Icon => SwitchIcon("Surge.png", "FlightSurge.png");

        public override Control SettingsControl
        {
            get
            {
                return new Surge6DofsEffectUI() { Effect = this };
            }
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, Surge6DofsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            double value = data.AccelerationSurge;

            EffectBounds bounds = settings.GetBounds(axisCapabilities);
            // Washout runs first, within the uncompressed bounds from the settings.
            value = washout.Process(settings, value, bounds);

            // Compression sees the washed-out value, so the bounds it returns follow what will
            // actually be output.
            bounds = DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);

            // The raw acceleration goes alongside the processed value; the final flag is true
            // unless ForwardWhenBraking is set.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.SurgeMm, data.AccelerationSurge, value, bounds, clampOutput: true, !settings.ForwardWhenBraking);
        }

        public override string RangeLabel => Settings.GetRangeLabel();

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Surge;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // The null placeholder geometry counts as unavailable. Otherwise the effect is
            // available only when the geometry's input axes include SurgeMm; a null geometry or
            // axis list gives false.
            return geometry is not Geometry.Composites.GenericGeometryNull && (geometry?.GetInputMotionAxis(true)?.Any(i => i == MotionAxis.SurgeMm) ?? false);
        }
    }
}
