/*
 * Maps left/right (sway) acceleration onto the extra traction-loss axis, in degrees.
 * GetMotionComponentsCore washes out the raw sway value against the settings' bounds, lets this
 * instance's dynamic range compression helper recompute the bounds from the washed-out value and
 * the time data, and yields one clamped, unreversed component. The effect is offered when the game
 * reports sway and the geometry exposes ExtraTLDegrees.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System.Linq;

namespace SimHub.Plugins.Motion.Effects.Implementations;

internal class ExtraAxisTractionLossSwayEffect : SimpleRangeEffect<ExtraAxisTractionLossSwayEffectSettings>, IDynamicRangeCompressionEffect
{
    public override Type GetSyncParentEffectType()
    {
        return null;
    }

    public override string AxisIcon
    {
        get { return "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSingleTL.png"; }
    }

    public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

    /// <summary>
    /// Defaults map a sway input of 30 to an output of 10 on the traction-loss axis, with smoothing
    /// at 70.
    /// </summary>
    public ExtraAxisTractionLossSwayEffect()
    {
        Settings.Smoothing = 70;
        Settings.ScalingRange.Output = 10;
        Settings.ScalingRange.Input = 30;
    }

    protected override void InitSettings(ExtraAxisTractionLossSwayEffectSettings initializedSettings)
    {
        // The axis is in degrees, but the input is registered in meters per second squared because
        // the source is an acceleration.
        initializedSettings.SetMotionUnits(MotionAxis.ExtraTLDegrees, UnitKind.MetersPerSecondsSquared);
    }

    protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
    {
        Settings.AccelerationFilter.Enabled = true;
        Settings.EnableDynamicRangeCompression = true;

        // RBR reverses the acceleration filter default set just above, so this branch must come
        // after it.
        if (targetGameFamily is GameFamily.RBR)
        {
            Settings.AccelerationFilter.Enabled = false;
        }
    }

    public override string Name { get { return "Sway"; } }
    public override string AxisNamePrefix => "Traction Loss Axis";
    public override string Description { get { return "Left/Right acceleration"; } }
    public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisTractionLoss;

    public override string Icon => SwitchIcon("Sway.png", "FlightSway.png");

    protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data,
        ExtraAxisTractionLossSwayEffectSettings settings, AxisCapabilities axisCapabilities)
    {
        var processedValue = data.AccelerationSway;

        var effectBounds = settings.GetBounds(axisCapabilities);

        // Washout comes before compression, so the compression helper works from the washed-out
        // value, not the raw acceleration.
        processedValue = (float)washout.Process(settings, processedValue, effectBounds);

        effectBounds = DynamicRangeCompressionHelper.Compute(settings, processedValue, data.TimeData, effectBounds);

        // The raw sway value is carried alongside the processed value; direction is never
        // reversed, so sway sign maps straight onto the axis.
        yield return new MotionEffectComponent(MotionTarget, MotionAxis.ExtraTLDegrees, data.AccelerationSway, processedValue,
            effectBounds, clampOutput: true, reverseDirection: false);
    }

    protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
    {
        // A null geometry or axis list yields false, so the effect stays hidden without a
        // traction-loss axis.
        return geometry?.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraTLDegrees) == true;
    }

    public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
    {
        return feedbackCapabilities.Sway;
    }
}
