/*
 * Holds the persisted settings of the single traction-loss axis. Actuator stroke and pivot
 * distance derive MaximumAngle and HalfAngle, which are excluded from JSON and recomputed on every
 * read. Each setter skips equal values and raises change notifications for the values that depend
 * on it. AxisLimitingChanged, raised through InvokeAxisLimitingChanged, makes the owning Geometry
 * reapply its settings when one is set.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLSingle
{
  using Motion.Geometry.AxisLimiting;
  using System;
  using System.Windows.Controls;
  using Newtonsoft.Json;
  using System.Runtime.CompilerServices;

  public class TLSingleAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
  {
    public TLSingleAxisSettings() : base()
    {
      this.AxisLimitingChanged += delegate { this.Geometry?.ApplySettings(); };
      this.AngularLimit = new AxisLimit(this);
    }

    public AxisLimit AngularLimit { get; }

    public event EventHandler AxisLimitingChanged;

    public void InvokeAxisLimitingChanged()
    {
      this.AxisLimitingChanged?.Invoke(this, new EventArgs());
    }

    #region Actuators

    [JsonIgnore]
    public double MaximumAngle => 90.0 - RadiansToDegrees(Math.Atan(this.ActuatorToPivotDistanceMm / this.ActuatorStrokeMm));

    [JsonIgnore]
    public double HalfAngle => MaximumAngle / 2.0;

    private double _ActuatorToPivotDistanceMm = 500;
    public double ActuatorToPivotDistanceMm
    {
      get { return _ActuatorToPivotDistanceMm; }
      set
      {
        if(_ActuatorToPivotDistanceMm == value) return;
        _ActuatorToPivotDistanceMm = value;

        // MaximumAngle and HalfAngle depend on this value, so bound views are told they changed
        // too.
        OnPropertyChanged(nameof(MaximumAngle));
        OnPropertyChanged(nameof(HalfAngle));
        OnPropertyChanged(nameof(ActuatorToPivotDistanceMm));
      }
    }

    private double _ActuatorStrokeMm = 150;
    public double ActuatorStrokeMm
    {
      get { return _ActuatorStrokeMm; }
      set
      {
        if(_ActuatorStrokeMm == value) return;
        _ActuatorStrokeMm = value;

        OnPropertyChanged(nameof(MaximumAngle));
        OnPropertyChanged(nameof(HalfAngle));
        OnPropertyChanged(nameof(ActuatorStrokeMm));
      }
    }

    private double _PivotDistanceFromDriver = 500.0;
    public double PivotDistanceFromDriver
    {
      get { return _PivotDistanceFromDriver; }
      set
      {
        if(_PivotDistanceFromDriver == value) return;
        _PivotDistanceFromDriver = value;
        OnPropertyChanged(nameof(PivotDistanceFromDriver));
      }
    }

    private static double RadiansToDegrees(double radians)
    {
      return radians * (180.0 / Math.PI);
    }
    #endregion

    private bool _BoundsEasing = true;
    public bool BoundsEasing
    {
      get
      {
        return this._BoundsEasing;
      }
      set
      {
        if(this._BoundsEasing == value) return;
        this._BoundsEasing = value;
        OnPropertyChanged(nameof(BoundsEasing));
      }
    }

    private double _ActuatorsSpikeFilterDegreesPerSecond = 50;
    public double ActuatorsSpikeFilterDegreesPerSecond
    {
      get
      {
        return this._ActuatorsSpikeFilterDegreesPerSecond;
      }
      set
      {
        if(this._ActuatorsSpikeFilterDegreesPerSecond == value) return;
        this._ActuatorsSpikeFilterDegreesPerSecond = value;
        // TypicalTimeLeftToRight is computed from this rate, so its text must be refreshed as
        // well.
        OnPropertyChanged(nameof(TypicalTimeLeftToRight));
        OnPropertyChanged(nameof(ActuatorsSpikeFilterDegreesPerSecond));
      }
    }

    [JsonIgnore]
    public string TypicalTimeLeftToRight => $"On a platform allowing +/- 10° of TL, this will take  " +
      $"{(20.0 / ActuatorsSpikeFilterDegreesPerSecond).ToString("0.0")}" +
      $"s to complete the travel from the full left to the full right position.";
  }
}
