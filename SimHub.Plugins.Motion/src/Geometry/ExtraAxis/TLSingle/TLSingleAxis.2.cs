/*
 * Models a single traction-loss extra axis and its settings editor. Premix may first scale the
 * ExtraTLDegrees input, using half of MaximumAngle as a default bound when BoundsEasing is on and
 * the user AngularLimit when it is enabled. Update then rate-limits that angle against
 * lastPosition, which persists between frames. It emits one SingleTractionLoss actuator position
 * plus a negated yaw for motion compensation. The editor control only exposes the axis through a
 * dependency property for its XAML to bind.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle
{
  using Motion.Contracts;
  using Motion.Core;
  using Motion.Models;
  using Motion.Outputs;
  using Motion.Outputs.ActuatorOrdering;
  using Motion.Geometry.ExtraAxis.TLCommon;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using System.Windows.Controls;
  using System;

  public partial class TLSingleAxisSettingsEditor : UserControl
  {
    public TLSingleAxisSettingsEditor()
    {
      this.InitializeComponent();
    }

    public TLSingleAxis Axis
    {
      get { return (TLSingleAxis)GetValue(AxisProperty); }
      set { SetValue(AxisProperty, value); }
    }

    public static readonly System.Windows.DependencyProperty AxisProperty =
        System.Windows.DependencyProperty.Register("Axis", typeof(TLSingleAxis), typeof(TLSingleAxisSettingsEditor));

  }

  public class TLSingleAxis : MotionGeometryItemBase<TLSingleAxisSettings>, IMotionExtraAxis, ITractionLossAxis
  {
    /// <summary>
    /// Last value returned by TruncateDisplacementsSpeed. It starts at 0 and carries over between
    /// Update calls, so the output ramps towards a distant target over several frames.
    /// </summary>
    private double lastPosition = 0;

    #region Hardware Config

    #region IMotionGeometryItem

    public override bool IsPrimaryGeometry => false;

    #endregion IMotionGeometryItem

    #region IMotionExtraAxis

    public string VariantName => null;

    #endregion

    public TLSingleAxis() : base()
    {

      this.ReviewManager.Register(Setup.Review.ReviewKey.Dimensions, Setup.Review.ReviewDefaultBehaviour.Required);
      this.ReviewManager.Register(Setup.Review.ReviewKey.Actuators_Stroke, Setup.Review.ReviewDefaultBehaviour.Required);

    }

    public override string SettingsResume => string.Format("Stroke {0:0}mm, Distance from pivot {1}mm", this.Settings.ActuatorStrokeMm, this.Settings.ActuatorToPivotDistanceMm);

    public override string Name => "Traction loss (Rear)";

    public override IEnumerable<ActuatorRole> GetOutputAxis()
    {
      yield return ActuatorRole.SingleTractionLoss;
    }

    public override IEnumerable<MotionAxis> GetInputMotionAxis(bool includeConversions = true, bool includeDirects = true)
    {
      yield return MotionAxis.ExtraTLDegrees;
    }

    public override double? GetMotionAxisMaxValue(MotionAxis motionAxis)
    {
      if(motionAxis == MotionAxis.ExtraTLDegrees)
      {
        // The input angle is signed, so the bound is half of the full swing. With the default 500
        // mm pivot distance and 150 mm stroke, MaximumAngle is about 16.7°, so this returns about
        // 8.35°.
        return Settings.MaximumAngle / 2;
      }
      return null;
    }

    public override string PreviewIcon => @"/SimHub.Plugins.Motion;component/Ressources/Icons/MotionSingleTL.png";

    public override GeometryResult Update(ITimeData timeData, IMotionState state, TLSingleAxisSettings currentSettings, IMotionInputData currentMotionInputData, MotionStateContext motionStateContext)
    {
      var result = new GeometryResult();
      var clippedPosition = this.TruncateDisplacementsSpeed(currentSettings, state.ExtraTLDegrees, timeDeltaSeconds: timeData.ClampedDtSeconds);

      // The normalized position is the limited angle over the half angle, so with the defaults
      // 8.35° maps to 1.0 and -4.2° maps to about -0.5.
      result.SetAxisPosition(ActuatorRole.SingleTractionLoss, currentSettings.MaximumAngle, ActuatorMovementUnit.Degrees, normalized: clippedPosition / (currentSettings.MaximumAngle / 2));

      result.MotionCompensationHasTLYaw = true;
      // Compensation yaw has the opposite sign of the rate-limited traction-loss angle.
      result.MotionCompensationTLYaw = -clippedPosition;
      result.MotionCompensationYawDistanceToPivot = currentSettings.PivotDistanceFromDriver;

      return result;
    }

    private double TruncateDisplacementsSpeed(TLSingleAxisSettings currentSettings, double position, double timeDeltaSeconds, Action onLimitHit = null)
    {
      // Frame time is clamped to 2–10 ms, so the step allowed per frame stays between 0.002 and
      // 0.01 times the spike-filter rate. At 50°/s, a 50 ms frame still moves at most 0.5°.
      timeDeltaSeconds = Math.Min(Math.Max(timeDeltaSeconds, 0.002), 0.01);
      var maximumSpeed = currentSettings.ActuatorsSpikeFilterDegreesPerSecond * timeDeltaSeconds;
      var limitedPosition = 0d;
      try
      {
        var currentTarget = position;
        var deltaTarget = currentTarget - lastPosition;

        // Example: with lastPosition 0 and a 0.5° step, a 3° target gives 0.5°, while a 0.3°
        // target is returned unchanged.
        if(Math.Abs(deltaTarget) > maximumSpeed)
        {
          limitedPosition = lastPosition + Math.Sign(deltaTarget) * maximumSpeed;
          onLimitHit?.Invoke();
        }
        else
        {
          limitedPosition = currentTarget;
        }

        return limitedPosition;
      }
      finally
      {
        // Stored in finally so that the next call steps from whatever value was returned.
        lastPosition = limitedPosition;
      }
    }

    public IMotionState Premix(ITimeData timeData, IMotionState state)
    {
      // With BoundsEasing, the default bound is GetMotionAxisMaxValue, which is half of
      // MaximumAngle; otherwise only AngularLimit can bound the angle.
      return state = Limit(this.Settings, state, Settings.BoundsEasing ? this.GetMotionAxisMaxValue(MotionAxis.ExtraTLDegrees) : null);
    }

    #endregion

    #region UI

    public override Control SettingsControl
    {
      get
      {
        // Each read builds a fresh editor bound to this axis.
        return new TLSingleAxisSettingsEditor
        {
          Axis = this
        };
      }
    }

    public override void ResetSetupWarnings()
    {

    }


    #endregion

    private static IMotionState Limit(TLSingleAxisSettings settings, IMotionState state, double? defaultBound)
    {
      var newState = new MotionState(state);

      if(settings.AngularLimit.Enabled)
      {
        // When both apply, the smaller of the half-angle bound and the user limit is used; without
        // a default bound, only the user limit applies.
        newState.ExtraTLDegrees = AxisLimiting.AxisLimitingHelper.ScaleShort(Math.Min(defaultBound ?? double.MaxValue, settings.AngularLimit.Limit), newState.ExtraTLDegrees);
      }
      else if(defaultBound.HasValue)
      {
        newState.ExtraTLDegrees = AxisLimiting.AxisLimitingHelper.ScaleShort(defaultBound.Value, newState.ExtraTLDegrees);
      }

      return newState;
    }

    public override void ResetStatesBeforeStarting()
    {
      
    }
  }
}
