/*
 * Turns the game's roll angle into one roll output per frame. GetMotionComponentsCore first makes
 * the roll continuous, then runs it through the base class washout, then lets the dynamic range
 * compression helper compute the bounds sent with the value. The angle tracker is the per-run
 * state here, and ResetStatesCore replaces it. Defaults enable the acceleration filter and range
 * compression, with their own values for flight games.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.SettingsBuilderModule;
using TaltaZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Geometry.Composites;

namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// Controls a single roll movement setup.
    /// </summary>
    public class RollEffect : SimpleRangeEffect<RollEffectSettings>, IDynamicRangeCompressionEffect
    {
        /// <summary>
        /// Keeps state across calls to GetMotionComponentsCore; reset replaces it rather than
        /// clearing it.
        /// </summary>
        private ContinuousAngleTracker continuousAngleTracker = new ContinuousAngleTracker();
        
        /// <summary>
        /// Created once per effect and not touched by ResetStatesCore, so whatever it tracks
        /// survives a reset.
        /// </summary>
        public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

        #region Composition sync override
        protected override void SyncWithParent(IMotionEffect parentEffect)
        {
            // Copies only the input range from the parent's settings; the other roll settings of
            // this effect stay as they are.
            Settings.CopyInputRangeFrom((parentEffect as RollEffect).Settings);
        }

        public override Type GetSyncParentEffectType() => null;
        #endregion


        public RollEffect()
        {
        }

        protected override void InitSettings(RollEffectSettings initializedSettings)
        {
            initializedSettings.SetMotionUnits(MotionAxis.RollDegrees, UnitKind.Degrees);
        }

        protected override void LoadDefaultSettingsInternal(GameReaderCommon.GameFamily targetGameFamily)
        {
            Settings.AccelerationFilter.Enabled = true;
            Settings.AccelerationFilter.AccelerationTimeIncrementEasyScale = 90;
            Settings.EnableDynamicRangeCompression = true;
            // Runs after the general defaults, so for flight games it overrides them: smoothing
            // becomes 70 and the acceleration filter just enabled is switched off again.
            if (targetGameFamily == GameReaderCommon.GameFamily.Flight)
            {
                Settings.Smoothing = 70;
                Settings.AccelerationFilter.Enabled = false;
            }
        }

        public override string Name => "Roll";

        public override string Description => "Left/Right tilt";
        public override string Icon => SwitchIcon("Roll.png", "FlightRoll.png");

        public override MotionCategory MotionCategory => MotionCategory.MotionPrimaryPlatform;

        protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(
            IMotionGeometry geometry, 
            IMotionInputData data, 
            RollEffectSettings settings, 
            AxisCapabilities axisCapabilities)
        {
            // The clamped frame time and the scaling input range go in with the raw roll; every
            // later step works on the result.
            var filtredMotion = continuousAngleTracker.GetContinuousAngle(data.TimeData.ClampedDtSeconds, data.OrientationRollDegrees, settings.ScalingRange.Input, ParentProfile.ProfileSettings);

            var bounds = settings.GetBounds(axisCapabilities);

            // Washout runs before range compression, so the compressor computes its bounds from
            // the washed-out value; swapping the two changes the bounds sent out.
            filtredMotion = base.washout.Process(settings,filtredMotion, bounds);
            bounds = DynamicRangeCompressionHelper.Compute(settings, filtredMotion, data.TimeData, bounds);

            // The raw game roll and the processed roll are both passed on, with the bounds
            // produced by range compression.
            yield return new MotionEffectComponent(
                    MotionTarget,
                    MotionAxis.RollDegrees,
                    data.OrientationRollDegrees,
                    filtredMotion, 
                    bounds,true
                    );
        }

        public override void ResetStatesCore()
        {
            // A fresh tracker means no angle history from before the reset feeds the next frame.
            continuousAngleTracker = new ContinuousAngleTracker();
        }

        public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
        {
            return feedbackCapabilities.Roll;
        }

        protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
        {
            return geometry is not GenericGeometryNull;
        }
    }
}
