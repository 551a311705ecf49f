/*
 * Turns traction loss into opposite-signed outputs on a front and a rear extra axis. Each call
 * asks TractionLossEffectHelper for an angle, both before and after ranging, along with its
 * bounds. The helper is given the direct-mode flag, the washout and the axis capabilities. The
 * bounds are split by Bias into front and rear variants; the front receives the negated angle and
 * the rear the angle as is. IsDirectMode is set only inside IsAvailableOnCurrentGame, so it keeps
 * its false default until that method has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.Helpers;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    public class ExtraAxisFrontRearTractionLossEffect : MotionEffectBase<ExtraAxisFrontRearTractionLossEffectSettings>,
        IDynamicRangeCompressionEffect
    {
        public override Type GetSyncParentEffectType()
        {
            return null;
        }

        public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionDualTL.png";

        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new();

        /// <summary>
        /// Backing field for IsDirectMode; written only through its private setter.
        /// </summary>
        private bool _isDirectMode;
        /// <summary>
        /// One helper per effect instance, used on every GetMotionComponentsCore call.
        /// </summary>
        private TractionLossEffectHelper helper = new TractionLossEffectHelper();

        /// <summary>
        /// Defaults are a 30 input traction-loss range, a 20 input velocity range, an output of 75,
        /// a bias of 70 and smoothing of 60. The correction curve is enabled with a gamma of 0.9
        /// and a zero threshold.
        /// </summary>
        public ExtraAxisFrontRearTractionLossEffect()
        {
            Settings.TractionLossRange.Input = 30;
            Settings.VelocityRange.Input = 20;
            Settings.OutputRange.Value = 75;
            Settings.Bias = 70;
            Settings.Smoothing = 60;
            Settings.CorrectionCurve.IsEnabled = true;
            Settings.CorrectionCurve.GammaFilter.Threshold = 0;
            Settings.CorrectionCurve.GammaFilter.GammaValue = 0.9;
        }

        protected override void InitSettings(ExtraAxisFrontRearTractionLossEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.ExtraTLFrontMm);
        }

        /// <summary>
        /// The generic defaults are set first, so the WreckFest branch below can turn the
        /// acceleration filter back off.
        /// </summary>
        protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.EnableControlledVelocity = true;
            Settings.EnableControlledVelocityMaxRangeReduction = true;

            if (targetGameFamily == GameFamily.WreckFest)
            {
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        /// <summary>
        /// The label follows the active mode. With defaults in TractionLoss mode it reads "30.0°
        /// &gt; " followed by the front and rear maximum outputs in millimetres, separated by a
        /// comma; any other mode shows the velocity input instead, for example "20.0ms² &gt; ".
        /// </summary>
        public override string RangeLabel
        {
            get
            {
                if (Settings.TractionLossMode == TractionLossMode.TractionLoss)
                    return Settings.TractionLossRange.Input.ToString("0.0") + "° > " +
                           Settings.GetFrontMaxOutputRange().ToString("0") + "mm," +
                           Settings.GetRearMaxOutputRange().ToString("0") + "mm";
                else
                    return Settings.VelocityRange.Input.ToString("0.0") + "ms² > " +
                           Settings.GetFrontMaxOutputRange().ToString("0") + "mm," +
                           Settings.GetRearMaxOutputRange().ToString("0") + "mm";
            }
        }

        public override string Name => "Traction loss";
        public override string AxisNamePrefix => "Front/Rear Traction Loss Axis";
        public override string Description => "Left/Right sideways slip";

        public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");
        public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisTractionLoss;

        public override System.Windows.Controls.Control SettingsControl
        {
            get
            {
                return new ExtraAxisFrontRearTractionLossEffectUI
                {
                    SourceEffect = this
                };
            }
        }

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(
            IMotionGeometry geometry,
            IMotionInputData data,
            ExtraAxisFrontRearTractionLossEffectSettings settings,
            AxisCapabilities axisCapabilities)
        {
            var results = new List<MotionEffectComponent>();

            // tlForce carries the angle before ranging, the ranged angle and the bounds; the
            // direct-mode flag chooses how the helper derives them.
            var tlForce = helper.GetTLAngle(data.TimeData, IsDirectMode, data, settings, washout, axisCapabilities);
            
            var front = settings.GetFrontMaxOutputRange();
            var rear = settings.GetRearMaxOutputRange();

            // The same bounds are biased twice, with true for the front and false for the rear,
            // using Bias (default 70).
            var boundsFront = tlForce.bounds.WithOutputBias(settings.Bias, true);
            var boundsRear = tlForce.bounds.WithOutputBias(settings.Bias, false);

            // The front values are negated, so the two axes move opposite ways for the same angle;
            // an angle of 5 gives front -5 and rear 5.
            results.Add(new MotionEffectComponent(
                MotionTarget,
                MotionAxis.ExtraTLFrontMm,
                -(tlForce.angleBeforeRange),
                -(tlForce.angle), boundsFront));

            results.Add(new MotionEffectComponent(
                MotionTarget,
                MotionAxis.ExtraTLRearMm,
                (tlForce.angleBeforeRange),
                (tlForce.angle), boundsRear));

            return results;
        }

        /// <summary>
        /// Both the front and rear traction-loss axes must exist; having only one makes the effect
        /// unavailable.
        /// </summary>
        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry?.GetInputMotionAxis()?.Any(i => 
                    i == MotionAxis.ExtraTLFrontMm) == true
 && geometry?.GetInputMotionAxis()?.Any(i => 
                        i == MotionAxis.ExtraTLRearMm) == true;
        }

        public bool IsDirectMode
        {
            get => _isDirectMode;
            // The early return means repeated capability checks with the same result raise no
            // property-change notifications.
            private set
            {
                if (_isDirectMode == value) return;
                _isDirectMode = value;
                NotifyPropertyChanged(nameof(IsDirectMode));
            }
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            // Records direct mode as a side effect of the availability check. The effect is
            // available if the game offers either local velocity or direct traction loss.
            IsDirectMode = feedbackCapabilities.DirectTractionLoss;
            return feedbackCapabilities.LocalVelocity || feedbackCapabilities.DirectTractionLoss;
        }
    }
}
