/*
 * Maps lateral acceleration to platform roll. Each frame the sway value is sign-adjusted for the
 * chosen lean direction and passed through washout against the axis input bounds. Dynamic range
 * compression then recomputes those bounds, and one RollDegrees component goes to this effect's
 * MotionTarget. Derived effects that name this type as their sync parent get their perceptual
 * forces and input range copied from it through SyncWithParent.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using SettingsBuilder;
using SettingsBuilder.Attributes;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.Helpers;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Geometry.Attributes;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.SettingsBuilderModule;
using System.Collections.Generic;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class SwayEffect : SimpleRangeEffect<SwayEffectSettings>, ITunableEffect, IMotionEffect, IAbstractSerialize, IDynamicRangeCompressionEffect, IEffectLimiter
    {
        public override void UpdateCurrentGameOptions(FeedbackCapabilities feedbackCapabilities)
        {
            SwayHelper.UpdateCurrentGameOptions(feedbackCapabilities);
        }

        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // The parent is cast to SwayEffect, and both values are copied so the child's scaling
            // matches the parent.
            Settings.PerceptualForces = (parentEffect as SwayEffect).Settings.PerceptualForces;
            Settings.CopyInputRangeFrom((parentEffect as SwayEffect).Settings);
        }

        /// <summary>
        /// Null makes this a root effect. SecondarySwayEffect returns this type instead.
        /// </summary>
        public override System.Type GetSyncParentEffectType() => null;

        public SwayHelper SwayHelper { get; } = new SwayHelper();

        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            // The acceleration filter and dynamic range compression are on by default. Dirt4 turns
            // the filter off.
            Settings.AccelerationFilter.Enabled = true;
            Settings.EnableDynamicRangeCompression = true;
            if (targetGameFamily == GameFamily.Dirt4)
            {
                Settings.Smoothing = 70; // set smoothing a bit higher because of noise in telemetry
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public override Control SettingsControl => new UI.SwayEffectUI()
        {
            SimpleRangeEffect = this,
            SwayEffectSettings = new SettingAdapter<SwayEffectSettings>(this),
            OutwardLabel = "Lean outward when cornering",
            InwardLabel = "Lean inward when cornering",
        };

        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        public SwayEffect()
        {
            // The default smoothing of 50 applies unless Dirt4 defaults raise it to 70.
            Settings.Smoothing = 50;
        }

        protected override void InitSettings(SwayEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.RollDegrees, UnitKind.MetersPerSecondsSquared);
        }

        public override string Name => "Sway to roll";

        public override string Description => "Left/Right acceleration to roll";

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        public override string Icon => SwitchIcon("Sway.png", "FlightSway.png");

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data, SwayEffectSettings settings, AxisCapabilities axisCapabilities)
        {
            var baseValue = data.AccelerationSway;

            // With OutwardForces off the sign flips, so 3 m/s² becomes -3 and the seat leans
            // inward.
            if (!settings.OutwardForces)
            {
                baseValue = -baseValue;
            }

            var inputRange = settings.GetBounds(axisCapabilities);
            // Washout works on the already sign-adjusted value, using the bounds for this
            // platform's axis capabilities.
            baseValue = washout.Process(settings, baseValue, inputRange);

            // Compression uses the washed value and the frame time to widen or narrow the range,
            // and that range replaces the one used for output.
            inputRange = DynamicRangeCompressionHelper.Compute(settings, baseValue, data.TimeData, inputRange);

            // The raw sway acceleration goes as the input value, and the processed value goes as
            // the output within the computed range.
            yield return new MotionEffectComponent(MotionTarget, MotionAxis.RollDegrees, data.AccelerationSway, baseValue, inputRange, true, dynamicRangeCompressionApplied: false);
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Available only when the game reports sway acceleration.
            return feedbackCapabilities.Sway;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            // A GenericGeometryNull platform cannot take this effect.
            if (geometry is GenericGeometryNull)
            {
                return false;
            }
            return true;
        }
    }
}
