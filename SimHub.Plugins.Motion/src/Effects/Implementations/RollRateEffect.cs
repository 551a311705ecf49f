/*
 * Turns the game's roll change velocity into a tilt on a roll axis, following the same path as the
 * pitch rate effect. Washout is applied to the velocity, and the bounds come from the settings and
 * axis capabilities, adjusted by dynamic range compression. RollRateEffect drives RollDegrees on
 * the primary target. SecondaryRollRateEffect targets the secondary platform and copies its input
 * range from RollRateEffect. ExtraAxisRollRateEffect switches to ExtraRollDegrees through
 * GetRollAxis. Both variants take their defaults from RollRateEffect.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Effects.Implementations
{


    public class SecondaryRollRateEffect : RollRateEffect
    {
        /// <summary>
        /// Naming RollRateEffect here is what lets SyncWithParent cast its parent to
        /// RollRateEffect.
        /// </summary>
        public override Type GetSyncParentEffectType()
        {
            return typeof(RollRateEffect);
        }

        public override Type LoadDefaultsFromType()
        {
            return typeof(RollRateEffect);
        }

        public override MotionTarget MotionTarget => MotionTarget.Secondary;
    }

    public class ExtraAxisRollRateEffect : RollRateEffect
    {
        public override Type LoadDefaultsFromType()
        {
            return typeof(RollRateEffect);
        }

        public override string AxisNamePrefix => "Roll Axis";

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionRoll.png";
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisRoll;

        /// <summary>
        /// Changing the axis also moves the units registration and the emitted component onto
        /// ExtraRollDegrees.
        /// </summary>
        protected override MotionAxis GetRollAxis()
        {
            return MotionAxis.ExtraRollDegrees;
        }

        /// <summary>
        /// Unavailable for a null geometry or for one that lacks ExtraRollDegrees without
        /// conversions.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            if (geometry == null)
                return false;
            return geometry.GetCapabilityNoConversionsAxis(GetRollAxis());
        }
    }
    public class RollRateEffect: SimpleRangeEffect<RollRateEffectSettings>, IDynamicRangeCompressionEffect
    {
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // Copies only the input range from the parent.
            Settings.CopyInputRangeFrom(((RollRateEffect)parentEffect).Settings);
        }

        /// <summary>
        /// Null for the primary effect and for the extra-axis variant, which does not override it.
        /// </summary>
        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        protected override void InitSettings(RollRateEffectSettings initializedSettings)
        {
            // Degrees per second are registered on whichever axis GetRollAxis returns.
            initializedSettings.SetMotionUnits(GetRollAxis(), UnitKind.DegreesPerSecond);
        }

        protected override void LoadDefaultSettingsInternal(GameReaderCommon.GameFamily targetGameFamily)
        {
            // Same filter and compression defaults as pitch rate; flight games also get a scaling
            // input of 30, smoothing of 70 and no acceleration filter.
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 90.0D;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.ScalingRange.Input = 30.0D;
                Settings.Smoothing = 70.0D;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public override string Name => "Roll rate";
        public override string Description => "Left/Right tilt based on roll change velocity";
        public override string Icon => SwitchIcon("Roll.png", "FlightRoll.png");
        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, RollRateEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            double incoming = data.OrientationRollVelocityDegreesPerSecond;

            EffectBounds bounds = settings.GetBounds(axisCapabilities);

            // Apply washout first
            incoming = washout.Process(settings, incoming, bounds);

            // Compute dynamic range compression
            bounds = DynamicRangeCompressionHelper.Compute(settings, data.OrientationRollVelocityDegreesPerSecond, data.TimeData, bounds);

            
            // The compression above was computed from the raw roll velocity; the component carries
            // that raw value, the washed-out value and the compressed bounds.
            yield return new MotionEffectComponent(MotionTarget, GetRollAxis(), data.OrientationRollVelocityDegreesPerSecond, incoming, bounds);
        }

        protected virtual MotionAxis GetRollAxis()
        {
            return MotionAxis.RollDegrees;
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Requires the game to report roll change velocity.
            return feedbackCapabilities.RollChangeVelocity;
        }

         protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // Available on any geometry except the null one.
            return !(geometry is SimHub.Plugins.Motion.Geometry.Composites.GenericGeometryNull);
        }
    }
}
