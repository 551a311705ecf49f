/*
 * Tilts the platform front to back according to how fast the vehicle's pitch is changing.
 * PitchRateEffect takes the game's pitch velocity and runs it through washout. It then asks
 * DynamicRangeCompressionHelper for bounds adjusted to the raw velocity, and outputs one
 * PitchDegrees component. SecondaryPitchRateEffect runs the same logic for the secondary platform.
 * It takes its defaults from PitchRateEffect and copies that effect's input range when the two are
 * synced.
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
using System;
using System.Collections.Generic;
using System.Windows.Controls;
namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class SecondaryPitchRateEffect : PitchRateEffect
    {
        /// <summary>
        /// Links this effect to the primary pitch rate effect, so SyncWithParent receives a
        /// PitchRateEffect.
        /// </summary>
        public override Type GetSyncParentEffectType() => typeof(PitchRateEffect);
        public override Type LoadDefaultsFromType() => typeof(PitchRateEffect);

        public override MotionTarget MotionTarget => MotionTarget.Secondary;

        public SecondaryPitchRateEffect() : base() { }
    }

    public class PitchRateEffect : SimpleRangeEffect<PitchRateSettings>
    {
        /// <summary>
        /// Null: the primary effect has no parent to sync from.
        /// </summary>
        public override Type GetSyncParentEffectType() => null;
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // Only the input range is copied; the parent's other settings stay separate. The
            // parent is expected to be a PitchRateEffect, as GetSyncParentEffectType says.
            Settings.CopyInputRangeFrom((parentEffect as PitchRateEffect).Settings);
        }

        //=================================================================================================
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        //=================================================================================================
        public PitchRateEffect()
        {
        }

        protected override void InitSettings(PitchRateSettings initializedSettings)
        {
            // Input is in degrees per second, but the output axis is pitch in degrees, so the
            // settings need both units.
            initializedSettings.SetMotionUnits(MotionAxis.PitchDegrees, UnitKind.DegreesPerSecond);
        }

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // By default, the acceleration filter and dynamic range compression are on.
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 90;
            Settings.EnableDynamicRangeCompression = true;

            // For the Gotrax family, the acceleration filter is replaced by heavier smoothing
            // (70).
            if (targetGameFamily == GameFamily.Gotrax)
            {
                Settings.Smoothing = 70;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        //=================================================================================================
        public override string Description => @"Front/Rear tilt based on pitch change velocity";
        public override string Icon => SwitchIcon("Pitch.png", "FlightPitch.png");

        private double maxIncomingNegativeUI;
        private double maxIncomingPositiveUI;

        /// <summary>
        /// Both setters raise a change notification only when the value actually changes, so the UI
        /// is not refreshed for repeated values.
        /// </summary>
        public double MaxIncomingNegativeUI { get => maxIncomingNegativeUI; private set { if (maxIncomingNegativeUI == value) return; maxIncomingNegativeUI = value; NotifyPropertyChanged(nameof(MaxIncomingNegativeUI)); } }
        public double MaxIncomingPositiveUI { get => maxIncomingPositiveUI; private set { if (maxIncomingPositiveUI == value) return; maxIncomingPositiveUI = value; NotifyPropertyChanged(nameof(MaxIncomingPositiveUI)); } }

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;
        public override string Name => "Pitch rate";
        public override string RangeLabel => Settings.GetRangeLabel();
        public override Control SettingsControl => new PitchRateEffectUI() { SimpleRangeEffect = this };

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, PitchRateSettings settings, AxisCapabilities axisCapabilities)
        {
            // Bounds are built from the platform's axis capabilities before washout, because
            // washout needs them to process the value.
            EffectBounds bounds = Settings.GetBounds(axisCapabilities);
            double value = data.OrientationPitchVelocityDegreesPerSecond;

            // Washout uses the settings passed in and the bounds from the line above.
            value = washout.Process(settings, value, bounds);

            // Compression is driven by the raw pitch velocity, not the washed-out value. The
            // bounds it returns replace the capability bounds for this frame's output.
            bounds = DynamicRangeCompressionHelper.Compute(settings, data.OrientationPitchVelocityDegreesPerSecond, data.TimeData, bounds);

            // The raw velocity is the input value and the washed-out value is the output value,
            // within the compressed bounds.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.PitchDegrees, data.OrientationPitchVelocityDegreesPerSecond, value, bounds, true, false);
        }

        public override void UpdateUIDataInternal()
        {
            base.UpdateUIDataInternal();
        }

        //=================================================================================================
        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities) => feedbackCapabilities.PitchChangeVelocity;
        /// <summary>
        /// Hidden when no motion geometry is configured.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry) => geometry is not GenericGeometryNull;
    }
}
