/*
 * Turns front/rear (surge) acceleration into a position on an extra surge axis.
 * GetMotionComponentsCore first runs the raw surge value through the inherited washout, using the
 * settings' bounds. The washed-out value then goes to this instance's dynamic range compression
 * helper, which returns the final bounds, and a single clamped component is yielded. The direction
 * is reversed unless ForwardWhenBraking is set. The target axis comes from the virtual
 * GetMotionAxis, so overriding it in a subclass changes both the output axis and the platform
 * availability check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Effects.Implementations;

internal class ExtraAxisSurgeEffect : MotionEffectBase<SurgeEffectSettings>, IDynamicRangeCompressionEffect
{
    public override Type GetSyncParentEffectType()
    {
        return null;
    }

    public override string AxisIcon
    {
        get { return "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSurge.png"; }
    }

    public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

    public ExtraAxisSurgeEffect()
    {
        // The separate positive and negative ranges and the single range all get the same mapping
        // of input 20 to output 75, so both scaling styles start from identical values.
        Settings.Smoothing = 60;

        Settings.SeparateScalingRange.Positive.Input = 20;
        Settings.SeparateScalingRange.Positive.Output = 75;
        Settings.SeparateScalingRange.Negative.Input = 20;
        Settings.SeparateScalingRange.Negative.Output = 75;

        Settings.ScalingRange.Input = 20;
        Settings.ScalingRange.Output = 75;
    }

    protected override void InitSettings(SurgeEffectSettings initializedSettings)
    {
        initializedSettings.SetMotionUnits(MotionAxis.ExtraSurgeMm, UnitKind.MetersPerSecondsSquared);
    }

    protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
    {
        Settings.AccelerationFilter.Enabled = true;

        Settings.EnableDynamicRangeCompression = true;

        // The acceleration filter is switched back off for RBR only after the general default has
        // enabled it, so these two assignments must stay in this order.
        if (targetGameFamily is GameFamily.RBR)
        {
            Settings.AccelerationFilter.Enabled = false;
        }
    }

    public override string Name { get { return "Surge"; } }
    public override string AxisNamePrefix => "Surge Axis";
    public override string Description { get { return "Front/Rear acceleration and braking"; } }
    public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisSurge;
    public override string Icon => SwitchIcon("Surge.png", "FlightSurge.png");

    public override Control SettingsControl
    {
        get { return new ExtraAxisSurgeEffectUI() { Effect = this }; }
    }

    protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data,
        SurgeEffectSettings settings, AxisCapabilities axisCapabilities)
    {
        var processedValue = data.AccelerationSurge;
        var effectBounds = settings.GetBounds(axisCapabilities);

        // Washout runs before compression, so compression and the yielded component see the
        // washed-out value rather than the raw acceleration.
        processedValue = (float)washout.Process(settings, processedValue, effectBounds);

        effectBounds = DynamicRangeCompressionHelper.Compute(settings, processedValue, data.TimeData, effectBounds);

        // The raw surge value travels alongside the processed one. reverseDirection is the
        // negation of ForwardWhenBraking, so with that flag false, braking and acceleration swap
        // direction on the axis.
        yield return new MotionEffectComponent(MotionTarget, GetMotionAxis(), data.AccelerationSurge, processedValue,
            effectBounds, clampOutput: true, reverseDirection: !settings.ForwardWhenBraking);
    }

    /// <summary>
    /// Override point that sets both the output axis and the axis checked by
    /// AvailableOnCurrentPlatform.
    /// </summary>
    protected virtual MotionAxis GetMotionAxis()
    {
        return MotionAxis.ExtraSurgeMm;
    }

    public override string RangeLabel => Settings.GetRangeLabel();


    public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
    {
        return feedbackCapabilities.Surge;
    }

    protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
    {
        // Calling GetMotionAxis here keeps availability in step with the axis the component
        // targets; a null geometry or axis list gives false.
        return geometry?.GetInputMotionAxis(true, true)?.Any(i => i == GetMotionAxis()) == true;
    }
}
