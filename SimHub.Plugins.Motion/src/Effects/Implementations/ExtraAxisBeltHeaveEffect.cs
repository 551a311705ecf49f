/*
 * Drives a seat-belt tensioner axis from the vertical (heave) belt acceleration in the input data.
 * On each frame, GetMotionComponentsCore takes the bounds built from the settings and the axis
 * capabilities. It lets this instance's dynamic range compression helper rework those bounds from
 * the heave value and the time data. It then hands the value and the bounds to the settings'
 * negative-torque expansion and forwards what comes back for the center tensioner axis. The effect
 * is offered only when the game reports heave and the geometry exposes one of the center, left or
 * right tensioner axes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System.Linq;

namespace SimHub.Plugins.Motion.Effects.Implementations;

internal class ExtraAxisBeltHeaveEffect : MotionEffectBase<ExtraAxisBeltHeaveEffectSettings>, IDynamicRangeCompressionEffect
{
    public override Type GetSyncParentEffectType()
    {
        return null;
    }

    public override string AxisIcon
    {
        get { return "/SimHub.Plugins.Motion;component/Ressources/SeatBelt.png"; }
    }

    /// <summary>
    /// One helper per effect instance; GetMotionComponentsCore passes it the settings, the current
    /// heave value and the time data on every frame.
    /// </summary>
    public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

    public ExtraAxisBeltHeaveEffect()
    {
        // Construction-time defaults: a scaling input of 5 maps to an output of 100, with absolute
        // negative-torque handling and a gain of 40. The LoadDefaultSettingsInternal override
        // below only adds compression.
        Settings.ScalingRange.Input = 5;
        Settings.ScalingRange.Output = 100;
        Settings.NegativeTorqueMode = NegativeTorqueMode.Absolute;
        Settings.Gain = 40;
    }

    protected override void InitSettings(ExtraAxisBeltHeaveEffectSettings initializedSettings)
    {
        // Units are registered only against the center tensioner axis, although the availability
        // check also accepts the left and right axes.
        initializedSettings.SetMotionUnits(MotionAxis.ExtraBeltTensionerCenterPercent, UnitKind.MetersPerSecondsSquared);
    }

    protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
    {
        Settings.EnableDynamicRangeCompression = true;
    }

    public override string Name { get { return "Heave"; } }
    public override string AxisNamePrefix => "Belt Axis";
    public override string Description { get { return "Up/Down acceleration"; } }
    public override MotionCategory MotionCategory => MotionCategory.BeltTensioner;
    public override string Icon => SwitchIcon("Heave.png", "FlightHeave.png");

    protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data,
        ExtraAxisBeltHeaveEffectSettings settings, AxisCapabilities axisCapabilities)
    {
        var effectBounds = settings.GetBounds(axisCapabilities);

        // Compression takes the bounds from GetBounds as its starting point, so it must run after
        // them; the bounds it returns replace them for every component yielded below.
        effectBounds = DynamicRangeCompressionHelper.Compute(settings, data.BeltAccelerationHeave, data.TimeData, effectBounds);

        // The heave value goes in raw, with no washout step, unlike the surge and sway effects;
        // each component produced by the negative-torque expansion is forwarded unchanged.
        foreach (var beltHeaveComponent in settings.WithNegativeTorque(MotionTarget, effectBounds, data.BeltAccelerationHeave,
                     MotionAxis.ExtraBeltTensionerCenterPercent))
        {
            yield return beltHeaveComponent;
        }
    }

    public override string RangeLabel => Settings.GetRangeLabel();

    public override Control SettingsControl
    {
        // A new control is built on every get, and this effect is handed to it through a
        // SettingAdapter typed on BeltSymmetricalEffectSettings.
        get { return new ExtraAxisBeltSymmetricalEffectSettingsUI() { BeltSymmetricalEffectSettings = new SettingAdapter<BeltSymmetricalEffectSettings>(this) }; }
    }

    public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
    {
        return feedbackCapabilities.Heave;
    }

    protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
    {
        // Each null-conditional chain yields false when the geometry or its axis list is null, so
        // a missing geometry makes the effect unavailable; the axis list is fetched once for each
        // of the three checks.
        return geometry?.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraBeltTensionerCenterPercent) == true ||
               geometry?.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraBeltTensionerLeftPercent) == true ||
               geometry?.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraBeltTensionerRightPercent) == true;
    }
}
