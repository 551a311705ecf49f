/*
 * Maps the game's belt surge acceleration onto the center belt tensioner, with an optional mode
 * that passes surge only while braking. IsAvailableOnCurrentGame records whether the game reports
 * brake input. GetMotionComponentsCore reads that flag on each call. In brake-only mode it keeps
 * only positive surge, scales it by an eased brake factor and ignores the reverse setting. Dynamic
 * range compression then reshapes the bounds, and WithNegativeTorque turns the signed value into
 * components. The effect is offered only when the platform's input axes include a center, left or
 * right belt tensioner.
 */
using GameReaderCommon.Feedback;
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Base;
using SimHub.Plugins.Motion.Effects.Base.Settings;
using SimHub.Plugins.Motion.Effects.Implementations.UI;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Transitions;
using TaltaZa.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations;

public class ExtraAxisBeltSurgeEffect : MotionEffectBase<ExtraAxisBeltSurgeEffectSettings>, ITunableEffect,
    IDynamicRangeCompressionEffect, IEffectLimiter
    {
    public DynamicRangeCompressionHelper DynamicRangeCompressionHelper { get; } = new();
    /// <summary>
    /// Stays false until IsAvailableOnCurrentGame runs, so brake-only mode cannot apply before
    /// then.
    /// </summary>
    bool hasBrake;
    
    public bool HasBrake
    {
      get => hasBrake;
      private set => hasBrake = value;
    }
    
    public override Type GetSyncParentEffectType()
    {
      return null;
    }
    
    public override string AxisIcon => "/SimHub.Plugins.Motion;component/Ressources/SeatBelt.png";

    /// <summary>
    /// Constructor defaults; LoadDefaultSettingsInternal only switches on range compression and
    /// leaves these values alone.
    /// </summary>
    public ExtraAxisBeltSurgeEffect()
    {
      Settings.Gain = 100;
      Settings.SoftBounds = false;
      Settings.Smoothing = 20;
    }

    protected override void InitSettings(ExtraAxisBeltSurgeEffectSettings initializedSettings)
    {
      // The input is an acceleration, hence meters per second squared on the center tensioner
      // axis.
      initializedSettings.SetMotionUnits(MotionAxis.ExtraBeltTensionerCenterPercent, UnitKind.MetersPerSecondsSquared);
    }

    protected override void LoadDefaultSettingsInternal(GameFamily targetGameFamily)
    {
      Settings.EnableDynamicRangeCompression = true;
    }

    public override string Name => "Surge";
    public override string AxisNamePrefix => "Belt Axis";
    public override string Description => "Front/Rear acceleration and braking to belt tensioner";
    public override MotionCategory MotionCategory => MotionCategory.BeltTensioner;
    public override string Icon => SwitchIcon("Surge.png", "FlightSurge.png");

    /// <summary>
    /// Each read builds a new control, with the direction panel bound to this effect instance.
    /// </summary>
    public override Control SettingsControl => new ExtraAxisBeltSymmetricalEffectSettingsUI()
    {
      BeltSymmetricalEffectSettings = new SettingAdapter<BeltSymmetricalEffectSettings>(this), ExtraInControl = new ExtraAxisBeltSurgeDirectionUI
      {
        ExtraAxisBeltSurgeEffect = this,
      },
    };

    protected override IEnumerable<MotionEffectComponent> GetMotionComponentsCore(IMotionGeometry geometry,
      IMotionInputData data, ExtraAxisBeltSurgeEffectSettings settings,
      AxisCapabilities axisCapabilities)
    {
      // Starting bounds, which range compression below may replace.
      var bounds = settings.GetBounds(axisCapabilities);

      var surge = data.BeltAccelerationSurge;
      var reverse = settings.ReverseDirection;
      // Brake-only mode needs both the setting and a game that reports brake; otherwise raw surge
      // and the user's reverse choice are used.
      if (settings.ActivateOnlyOnBraking && HasBrake)
      {
        // The threshold is at least 1, even when BrakingLevelPercent is 0 or negative.
        var brakingThreshold = Math.Max(settings.BrakingLevelPercent, 1);
        
        // Negative surge is clamped to 0 before scaling, so in this mode only positive surge can
        // reach the belt, weighted by the eased brake factor.
        surge = (float)(SimHub.Plugins.Motion.Transitions.TransitionHelpers.EaseInOut(MathExtensions.Offset(0, brakingThreshold, data.Brake, true), 0, 1) * Math.Max(0, surge));
        // The sign is fixed in brake-only mode, whatever ReverseDirection says.
        reverse = false;
      }
      
      // Compression sees the surge after brake gating, so its range follows the signal actually
      // sent.
      bounds = DynamicRangeCompressionHelper.Compute(settings, surge, data.TimeData, bounds);
      
      foreach (var cmp in settings.WithNegativeTorque(MotionTarget, bounds, reverse ? -surge : surge,
                 MotionAxis.ExtraBeltTensionerCenterPercent))
      {
        yield return cmp;
      }
    }

    public override string RangeLabel => Settings.GetRangeLabel();

    public override bool IsAvailableOnCurrentGame(FeedbackCapabilities feedbackCapabilities)
    {
      // Side effect: the brake capability is stored on both the effect and its settings, but
      // availability depends only on surge.
      HasBrake = feedbackCapabilities.Brake;
      Settings.HasBrake = HasBrake;
      return feedbackCapabilities.Surge;
    }

    protected override bool AvailableOnCurrentPlatform(IMotionGeometry geometry)
    {
      // True if any of the three belt tensioner axes is present; a null geometry or a null axis
      // list gives false through the == true checks.
      return geometry?.GetInputMotionAxis(true, true)?.Any(i =>
        i == MotionAxis.ExtraBeltTensionerCenterPercent) == true || geometry?.GetInputMotionAxis(true, true)?.Any(i =>
        i == MotionAxis.ExtraBeltTensionerLeftPercent) == true || geometry?.GetInputMotionAxis(true, true)?.Any(i =>
        i == MotionAxis.ExtraBeltTensionerRightPercent) == true;
    }
}
