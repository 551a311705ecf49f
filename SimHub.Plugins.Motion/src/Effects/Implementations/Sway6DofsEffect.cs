/*
 * Turns the game's lateral acceleration into a sway displacement for a six-DOF platform. The
 * pipeline matches surge, except that the value's sign is flipped unless OutwardForces is set. The
 * flipped value then goes through washout, and dynamic range compression recomputes the bounds
 * before one clamped SwayMm component is yielded. Game capabilities are forwarded to a SwayHelper.
 * The settings screen reuses SwayEffectUI through a SettingAdapter, with outward and inward
 * labels. Input range settings can be copied from the SwayEffect parent, and the defaults turn
 * that sync on.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Common;
using SimHub.Plugins.Motion.Models;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Implementations.Helpers;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class Sway6DofsEffect : SimpleRangeEffect<Sway6DofsEffectSettings>, ITunableEffect, IDynamicRangeCompressionEffect
    {
		/// <summary>
		/// Receives the current game's feedback capabilities whenever UpdateCurrentGameOptions is
		/// called.
		/// </summary>
		public SwayHelper SwayHelper { get; } = new SwayHelper();
		public override void UpdateCurrentGameOptions(FeedbackCapabilities feedbackCapabilities)
		{
			SwayHelper.UpdateCurrentGameOptions(feedbackCapabilities);
		}

		public override Type GetSyncParentEffectType() => typeof(SwayEffect);

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.EnableDynamicRangeCompression = true;

            if (targetGameFamily == GameFamily.Flight)
            {
                // For flight games, smoothing rises from the constructor's 50 to 70 and the
                // acceleration filter is turned off.
                Settings.Smoothing = 70;
                Settings.AccelerationFilter.Enabled = false;
            }
            SyncWithParentEffect = true;
        }

        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // The parent is the SwayEffect named by GetSyncParentEffectType; only its input range
            // is copied.
            Settings.CopyInputRangeFrom((parentEffect as SwayEffect).Settings);
        }

        public override Control SettingsControl
        {
            get
            {
                // The control gets this effect both directly and wrapped in a SettingAdapter typed
                // for SwayEffectSettings. The labels name the two directions that the
                // OutwardForces setting chooses between.
                var control = new SwayEffectUI() { SimpleRangeEffect = this, SwayEffectSettings = new SettingAdapter<SwayEffectSettings>(this), OutwardLabel = "Slide outward when cornering", InwardLabel = "Slide inward when cornering" };
                return control;
            }
        }

        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();


        public Sway6DofsEffect()
        {
            Settings.Smoothing = 50;
        }

        protected override void InitSettings(Sway6DofsEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.SwayMm, UnitKind.MetersPerSecondsSquared);
        }

        public override string Name => "Sway";
        public override string Description => "Left/Right acceleration to sway";
        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;
        public override string Icon => SwitchIcon("Sway.png", "FlightSway.png");

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, Sway6DofsEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            double value = data.AccelerationSway;

            // With OutwardForces off the sign flips before washout, e.g. 3 m/s² becomes -3,
            // reversing the sway direction.
            if (!settings.OutwardForces)
            {
                value = -value;
            }

            EffectBounds bounds = settings.GetBounds(axisCapabilities);
            // Washout works on the possibly inverted value, within the settings' bounds.
            value = washout.Process(settings, value, bounds);

            // Compression sees the washed-out value and replaces the bounds for this frame.
            bounds = DynamicRangeCompressionHelper.Compute(settings, value, data.TimeData, bounds);

            // The raw acceleration is passed uninverted, while the output uses the processed
            // value; the final flag is fixed at false here.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.SwayMm, data.AccelerationSway, value, bounds, clampOutput: true, false);
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Sway;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // The effect is unavailable for the null placeholder geometry, or when SwayMm is not
            // among the geometry's input axes.
            return geometry is not Geometry.Composites.GenericGeometryNull && (geometry?.GetInputMotionAxis(true)?.Any(i => i == MotionAxis.SwayMm) ?? false);
        }
    }
}
