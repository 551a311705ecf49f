/*
 * Drives an extra traction-loss axis, in degrees, from either a direct traction-loss value or
 * local velocity, depending on what the game supports. IsAvailableOnCurrentGame records
 * direct-traction-loss support in IsDirectMode. On each frame, that flag, the time data, the
 * settings and the inherited washout go to a TractionLossEffectHelper, which returns the processed
 * angle, the bounds and the raw value. GetMotionComponentsCore wraps these into one component on
 * OutputAxis. SyncWithParent copies traction-loss settings from a TractionLossEffect, while
 * GetSyncParentEffectType returns null for this class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.Helpers;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using System.Linq;

namespace SimHub.Plugins.Motion.Effects.Implementations;

public class ExtraAxisTractionLossEffect : MotionEffectBase<ExtraAxisTractionLossEffectSettings>, IDynamicRangeCompressionEffect
{
    /// <summary>
    /// Backing field for IsDirectMode; it is written only through the property setter so change
    /// notification fires.
    /// </summary>
    private bool isDirectMode;

    public override Type GetSyncParentEffectType()
    {
        return null;
    }

    protected override void SyncWithParent(IMotionEffect parentEffect)
    {
        // Precondition: parentEffect must be a TractionLossEffect; any other type makes the
        // as-cast null and the Settings access throw.
        Settings.CopyTLSettingsFrom((parentEffect as TractionLossEffect).Settings);
    }

    public override string AxisIcon
    {
        get { return "/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSingleTL.png"; }
    }

    public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new DynamicRangeCompressionHelper();

    /// <summary>
    /// Per-instance helper that computes the angle from the time data, the input data, the settings
    /// and the washout.
    /// </summary>
    private TractionLossEffectHelper helper = new TractionLossEffectHelper();

    public ExtraAxisTractionLossEffect()
    {
        // Defaults: a traction-loss input of 30 and a velocity input of 20, an output range of 10,
        // and a gamma correction curve enabled with threshold 0 and gamma 0.9.
        Settings.TractionLossRange.Input = 30f;
        Settings.VelocityRange.Input = 20f;
        Settings.OutputRange.Value = 10f;
        Settings.Smoothing = 60f;
        Settings.CorrectionCurve.IsEnabled = true;
        Settings.CorrectionCurve.GammaFilter.Threshold = 0;
        Settings.CorrectionCurve.GammaFilter.GammaValue = 0.9;
    }

    protected override void InitSettings(ExtraAxisTractionLossEffectSettings initializedSettings)
    {
        initializedSettings.SetMotionUnits(MotionAxis.ExtraTLDegrees);
    }

    protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
    {
        Settings.AccelerationFilter.Enabled = true;
        // Controlled velocity and its max-range reduction are both enabled by default; their
        // effect is applied inside the settings and the helper, not in this class.
        Settings.EnableControlledVelocity = true;
        Settings.EnableControlledVelocityMaxRangeReduction = true;

        Settings.EnableDynamicRangeCompression = true;

        // For RBR, smoothing rises from the constructor's 60 to 70, and the acceleration filter
        // enabled just above is turned off again.
        if (targetGameFamily is GameFamily.RBR)
        {
            Settings.Smoothing = 70;
            Settings.AccelerationFilter.Enabled = false;
        }
    }

    public override string RangeLabel
    {
        get
        {
            // The label follows the active mode: the traction-loss range in TractionLoss mode, and
            // the velocity range for any other mode.
            if (Settings.TractionLossMode == TractionLossMode.TractionLoss) return Settings.TractionLossRange.GetRangeLabel();
            return Settings.VelocityRange.GetRangeLabel();
        }
    }

    public override string Name { get { return "Rear Traction loss"; } }
    public override string AxisNamePrefix => "Traction Loss Axis";
    public override string Description { get { return "Left/Right sideways slip"; } }
    public override string Icon => SwitchIcon("TractionLoss.png", "FlightTractionLoss.png");
    public override MotionCategory MotionCategory => MotionCategory.MotionExtraAxisTractionLoss;

    public override Control SettingsControl
    {
        get { return new ExtraAxisTractionLossEffectUI() { SourceEffect = this }; }
    }

    /// <summary>
    /// Virtual so a subclass can redirect the output, but the availability check below always tests
    /// ExtraTLDegrees.
    /// </summary>
    public virtual MotionAxis OutputAxis => MotionAxis.ExtraTLDegrees;

    protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry, IMotionInputData data,
        ExtraAxisTractionLossEffectSettings settings, AxisCapabilities axisCapabilities)
    {
        var components = new List<MotionEffectComponent>();

        // IsDirectMode holds whatever the last IsAvailableOnCurrentGame call set, so the game
        // check has to run before components are built for the helper to pick the right source.
        var (processedValue, effectBounds, rawValue, filteredRpmAccValue) = helper.GetTLAngle(data.TimeData, IsDirectMode, data,
            settings, washout, axisCapabilities);

        // Exactly one component is produced, carrying the helper's raw value for reference and
        // never reversed.
        components.Add(new MotionEffectComponent(MotionTarget, OutputAxis, rawValue, processedValue,
            effectBounds, clampOutput: true, reverseDirection: false));

        return components;
    }

    protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
    {
        return geometry?.GetInputMotionAxis(true, true)?.Any(i => i == MotionAxis.ExtraTLDegrees) == true;
    }

    public bool IsDirectMode
    {
        get { return isDirectMode; }
        private set
        {
            // The equality guard stops repeated game checks with the same result from raising
            // PropertyChanged.
            if (isDirectMode == value) return;
            isDirectMode = value;
            NotifyPropertyChanged("IsDirectMode");
        }
    }

    public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
    {
        // Side effect inside an availability query: each call refreshes the mode flag used by
        // GetMotionComponentsCore.
        IsDirectMode = feedbackCapabilities.DirectTractionLoss;
        // Either capability makes the effect available; a game with only local velocity leaves
        // IsDirectMode false, so the helper works from velocity.
        return feedbackCapabilities.LocalVelocity || feedbackCapabilities.DirectTractionLoss;
    }
}
