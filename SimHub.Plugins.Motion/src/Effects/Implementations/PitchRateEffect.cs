/*
 * Maps the game's pitch change velocity to a tilt on a pitch axis. The velocity is passed through
 * washout, and the bounds are adjusted by dynamic range compression. PitchRateEffect drives the
 * PitchDegrees axis on the primary platform. SecondaryPitchRateEffect sends the same output to the
 * secondary target and copies its input range from the primary effect through SyncWithParent.
 * ExtraAxisPitchRateEffect moves the output to the ExtraPitchDegrees axis by overriding
 * GetPitchAxis. Both variants load their defaults from PitchRateEffect.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations
{

    public class SecondaryPitchRateEffect : PitchRateEffect
    {
        /// <summary>
        /// The parent type named here is the one SyncWithParent casts the parent effect to.
        /// </summary>
        public override Type GetSyncParentEffectType()
        {
            return typeof(PitchRateEffect);
        }

        public override Type LoadDefaultsFromType()
        {
            return typeof(PitchRateEffect);
        }

        public override MotionTarget MotionTarget => MotionTarget.Secondary;
    }


    /// <summary>
    /// Separate pitch-axis variant; it keeps the null sync parent inherited from PitchRateEffect.
    /// </summary>
    public class ExtraAxisPitchRateEffect : PitchRateEffect
    {
        public override Type LoadDefaultsFromType()
        {
            return typeof(PitchRateEffect);
        }

        public override string AxisNamePrefix => "Pitch Axis";

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionPitch.png";
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisPitch;

        /// <summary>
        /// Overriding the axis also changes which axis InitSettings registers units for and which
        /// axis the component is emitted on.
        /// </summary>
        protected override MotionAxis GetPitchAxis()
        {
            return MotionAxis.ExtraPitchDegrees;
        }

        /// <summary>
        /// Needs a geometry that offers ExtraPitchDegrees without conversions; a null geometry
        /// makes the effect unavailable.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            if (geometry == null)
                return false;

            return geometry.GetCapabilityNoConversionsAxis(GetPitchAxis());
        }
    }

    public class PitchRateEffect : SimpleRangeEffect<PitchRateSettings>, IDynamicRangeCompressionEffect
    {
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        /// <summary>
        /// Null here: the primary effect names no parent to sync from.
        /// </summary>
        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // Only the input range is copied; the cast depends on the parent type named by
            // GetSyncParentEffectType.
            Settings.CopyInputRangeFrom(((PitchRateEffect)parentEffect).Settings);
        }

        protected override void InitSettings(PitchRateSettings initializedSettings)
        {
            // Units are registered on whichever axis GetPitchAxis returns, so subclasses that
            // override it get degrees per second on their own axis.
            initializedSettings.SetMotionUnits(GetPitchAxis(), UnitKind.DegreesPerSecond);
        }

        protected override void LoadDefaultSettingsInternal(GameReaderCommon.GameFamily targetGameFamily)
        {
            // Defaults turn on both the acceleration filter and dynamic range compression; flight
            // games instead get smoothing of 70 with the acceleration filter turned off.
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 90.0D;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.Flight)
            {
                Settings.Smoothing = 70.0D;
                Settings.AccelerationFilter.Enabled = false;
            }

        }

        public override string Description => "Front/Rear tilt based on pitch change velocity";
        public override string Icon => SwitchIcon("Pitch.png", "FlightPitch.png");


        private double maxIncomingNegativeUI;
        public double MaxIncomingNegativeUI
        {
            get => this.maxIncomingNegativeUI;
            private set
            {
                // The equality check stops a change notification when the value has not changed;
                // the positive counterpart below works the same way.
                if (this.maxIncomingNegativeUI == value)
                    return;

                this.maxIncomingNegativeUI = value;
                this.NotifyPropertyChanged("MaxIncomingNegativeUI");
            }
        }
        private double maxIncomingPositiveUI;
        public double MaxIncomingPositiveUI
        {
            get => this.maxIncomingPositiveUI;
            private set
            {
                if (this.maxIncomingPositiveUI == value)
                    return;

                this.maxIncomingPositiveUI = value;
                this.NotifyPropertyChanged("MaxIncomingPositiveUI");
            }
        }

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;
        public override string Name => "Pitch rate";
        public override string RangeLabel => Settings.GetRangeLabel();

        /// <summary>
        /// A new settings control, bound to this effect, is created on each access.
        /// </summary>
        public override Control SettingsControl => new PitchRateEffectUI() { SimpleRangeEffect = this };

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, PitchRateSettings settings, AxisCapabilities axisCapabilities)
        {
            EffectBounds bounds = settings.GetBounds(axisCapabilities);

            double incoming = data.OrientationPitchVelocityDegreesPerSecond;

            // Apply washout first
            incoming = washout.Process(settings, incoming, bounds);        // Compute dynamic range compression
            // Compression is computed from the raw pitch velocity, not the washed-out value, and
            // replaces the bounds used for the component.
            bounds = DynamicRangeCompressionHelper.Compute(settings, data.OrientationPitchVelocityDegreesPerSecond, data.TimeData, bounds);

            // The component gets the raw velocity together with the washed-out value and the
            // compressed bounds.
            yield return new MotionEffectComponent(MotionTarget, GetPitchAxis(), data.OrientationPitchVelocityDegreesPerSecond, incoming, bounds);
        }

        protected virtual MotionAxis GetPitchAxis()
        {
            return MotionAxis.PitchDegrees;
        }

        public override void UpdateUIDataInternal()
        {
            base.UpdateUIDataInternal();
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Only games that report pitch change velocity can use this effect.
            return feedbackCapabilities.PitchChangeVelocity;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return !(geometry is SimHub.Plugins.Motion.Geometry.Composites.GenericGeometryNull);
        }
    }
}
