/*
 * Turns the game's front/rear (surge) acceleration into pitch motion. Each frame,
 * GetMotionComponentsCore takes the surge acceleration, runs it through washout, and has the
 * DynamicRangeCompressionHelper recompute the bounds from that filtered value. It then yields
 * exactly one pitch component. The other overrides set defaults and units, and decide when the
 * effect is offered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    internal class SurgeEffect : MotionEffectBase<SurgeEffectSettings>, IDynamicRangeCompressionEffect
    {
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // Only the input range is copied from the parent; the parent is cast to SurgeEffect to
            // reach its settings.
            Settings.CopyInputRangeFrom((parentEffect as SurgeEffect).Settings);
        }
        
        public override Type GetSyncParentEffectType()
        {
            // Returning null means this effect names no parent effect type to sync with.
            return null;
        }
        
        /// <summary>
        /// The helper instance lives as long as the effect, so any state it keeps carries over
        /// between frames.
        /// </summary>
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();
        
        protected override void InitSettings(SurgeEffectSettings initializedSettings)
        {
            // Pairs the pitch-degree output axis with an input measured in metres per second
            // squared.
            initializedSettings.SetMotionUnits(MotionAxis.PitchDegrees, UnitKind.MetersPerSecondsSquared);   
        }
        
        protected override void LoadDefaultSettingsInternal(GameReaderCommon.GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 4;
            Settings.Smoothing = 50;
            Settings.EnableDynamicRangeCompression = true;
            
            // This check runs after the general defaults, so on iRacing it turns off the
            // acceleration filter enabled just above.
            if (targetGameFamily == GameReaderCommon.GameFamily.IRacingV5) {
                Settings.AccelerationFilter.Enabled = false;
            }
        }
        
        public override string Name => "Surge to pitch";

        public override string Description => "Front/Rear acceleration and braking to pitch";

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        public override string Icon => SwitchIcon( "Surge.png", "FlightSurge.png");

        public override Control SettingsControl => new SurgeEffectUI()
        {
            Effect = this,
        };

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry,
            IMotionInputData data, SurgeEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            var acceleration = data.AccelerationSurge;
            
            var bounds = settings.GetBounds(axisCapabilities);
            
            acceleration = washout.Process(settings, acceleration, bounds);
            // Compression comes after washout, so the bounds follow the already-filtered
            // acceleration rather than the raw value.
            bounds = DynamicRangeCompressionHelper.Compute(settings, acceleration, data.TimeData, bounds);
            
            // Both the raw surge value and the processed acceleration are passed on, and the final
            // flag is the inverse of ForwardWhenBraking.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.PitchDegrees, data.AccelerationSurge, acceleration, bounds, true, !settings.ForwardWhenBraking);
        }

        public override string RangeLabel => Settings.GetRangeLabel();

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.Surge;

        /// <summary>
        /// The effect is unavailable only when the geometry is the GenericGeometryNull placeholder.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) => !(geometry is GenericGeometryNull);
    }
}
