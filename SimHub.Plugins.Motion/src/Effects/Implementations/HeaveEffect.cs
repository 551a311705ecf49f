/*
 * Turns the game's vertical acceleration into a single heave motion component.
 * GetMotionComponentsCore first applies washout within the configured bounds. It then lets
 * DynamicRangeCompressionHelper adjust those bounds from the processed value. Finally it emits
 * both the raw and processed values on the axis given by GetHeaveAxis.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;
using System.Collections.Generic;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using GameReaderCommon;
using GameReaderCommon.Feedback;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class HeaveEffect : SimpleRangeEffect<HeaveEffectSetting>, ITunableEffect, IDynamicRangeCompressionEffect
    {
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // Copies only the input range from the parent heave effect.
            var parent = parentEffect as HeaveEffect;

            Settings.CopyInputRangeFrom(parent.Settings);
        }

        public override Type GetSyncParentEffectType() => null;

        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new ();

        public HeaveEffect()
        {
        }

        protected override void InitSettings(HeaveEffectSetting initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.HeaveMm, UnitKind.MetersPerSecondsSquared);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // Defaults are an input range of 15 and smoothing of 50. Flight games get a wider
            // input range of 20 and heavier smoothing of 70.
            Settings.Smoothing = 50d;
            Settings.ScalingRange.Input = 15;

            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.ScalingRange.Input = 20;
                Settings.Smoothing = 70d;
            }
        }

        public override string Name => "Heave";

        public override string Description => "Up/Down acceleration";

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        public override string Icon => SwitchIcon("Heave.png", "FlightHeave.png");
        
        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, HeaveEffectSetting settings, AxisCapabilities axisCapabilities)
        {
            double heave = data.AccelerationHeave;

            var bounds = settings.GetBounds(axisCapabilities);

            heave = washout.Process(settings, heave, bounds);

            // Compression works on the washed-out value, so it sees what will be sent rather than
            // the raw acceleration.
            bounds = this.DynamicRangeCompressionHelper.Compute(settings, heave, data.TimeData, bounds);

            yield return new MotionEffectComponent(MotionTarget, GetHeaveAxis(), data.AccelerationHeave, heave, bounds, true, Settings.ReverseDirection);
        }
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Heave;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry is not Geometry.Composites.GenericGeometryNull;
        }

        /// <summary>
        /// Virtual so a derived effect can send the same processing to another axis.
        /// </summary>
        protected virtual MotionAxis GetHeaveAxis()
        {
            return MotionAxis.HeaveMm;
        }
    }
}
