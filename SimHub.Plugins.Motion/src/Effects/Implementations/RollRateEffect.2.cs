/*
 * Tilts the platform left and right according to how fast the vehicle's roll is changing.
 * RollRateEffect reads the game's roll velocity and runs it through washout within bounds from the
 * axis capabilities. It then lets DynamicRangeCompressionHelper adjust those bounds from the raw
 * velocity, and outputs one RollDegrees component. SecondaryRollRateEffect targets the secondary
 * platform, takes its defaults from RollRateEffect and copies its input range when synced.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using System.Collections.Generic;
namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class SecondaryRollRateEffect : RollRateEffect
    {
        /// <summary>
        /// Ties sync and defaults to the primary roll rate effect, which is what SyncWithParent
        /// casts to.
        /// </summary>
        public override System.Type GetSyncParentEffectType() => typeof(RollRateEffect);
        public override System.Type LoadDefaultsFromType() => typeof(RollRateEffect);

        public override MotionTarget MotionTarget => MotionTarget.Secondary;
    }

    public class RollRateEffect : SimpleRangeEffect<RollRateEffectSettings>
    {
        //=================================================================================================
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // Only the input range is shared with the parent; smoothing, filters and other
            // settings stay independent.
            Settings.CopyInputRangeFrom((parentEffect as RollRateEffect).Settings);
        }
        /// <summary>
        /// Null: the primary roll effect has no parent.
        /// </summary>
        public override System.Type GetSyncParentEffectType() => null;

        //=================================================================================================
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        //=================================================================================================
        public RollRateEffect()
        {
        }

        protected override void InitSettings(RollRateEffectSettings initializedSettings)
        {
            // Input in degrees per second drives an output axis measured in degrees.
            initializedSettings.SetMotionUnits(MotionAxis.RollDegrees, UnitKind.DegreesPerSecond);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // The defaults match the pitch rate effect: the acceleration filter and dynamic range
            // compression are on.
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 90;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.Gotrax)
            {
                // The Gotrax family also gets an input range of 30, plus smoothing 70 in place of
                // the acceleration filter.
                Settings.ScalingRange.Input = 30;
                Settings.Smoothing = 70;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        //=================================================================================================
        public override string Name => "Roll rate";
        public override string Description => @"Left/Right tilt based on roll change velocity";
        public override string Icon => SwitchIcon("Roll.png", "FlightRoll.png");

        //=================================================================================================
        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, RollRateEffectSettings settings,  AxisCapabilities axisCapabilities)
        {
            double value = data.OrientationRollVelocityDegreesPerSecond;

            // Bounds must exist before washout, because washout clamps or scales against them.
            EffectBounds bounds = Settings.GetBounds(axisCapabilities);

            value = washout.Process(settings, value, bounds);

            // Compression takes the raw roll velocity, not the washed-out value, and its bounds
            // replace the capability bounds.
            bounds = DynamicRangeCompressionHelper.Compute(settings, data.OrientationRollVelocityDegreesPerSecond, data.TimeData, bounds);

            // The raw velocity is passed as input, alongside the processed value.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.RollDegrees, data.OrientationRollVelocityDegreesPerSecond, value, bounds, true, false);
        }

        //=================================================================================================
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.RollChangeVelocity;
        /// <summary>
        /// Hidden when no motion geometry is configured.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) => geometry is not GenericGeometryNull;
    }
}
