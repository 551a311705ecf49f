/*
 * Holds the yaw axis settings and raises property change notifications for them, together with the
 * values derived from them. UnlimitedYaw and YawLimit.Enabled combine into two flags: continuous
 * yaw when unlimited with the limit off, and a notice when unlimited with the limit on. Changing
 * either one raises the device geometry change event. The range is clamped when set. Raising
 * AxisLimitingChanged reapplies the settings on Geometry.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using System;
using System.Linq;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Yaw;

public class YawAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
{
    private double axisRangeDegrees = 180;
    private bool unlimitedYaw;
    private UnlimitedYawOutputConvention unlimitedYawOutputConvention = UnlimitedYawOutputConvention.SignedNormalized;
    private double actuatorsSpikeFilterDegreesPerSecond = 180;
    private double seatToPivotLateralOffsetMm;
    private double seatToPivotForwardOffsetMm;
    private double seatToPivotVerticalOffsetMm;

    public YawAxisSettings()
    {
        // The limit starts at 90, and the handlers for it are attached right after.
        YawLimit = new AxisLimit(this) { Limit = 90 };
        AxisLimitingChanged += (_, _) => Geometry?.ApplySettings();
        YawLimit.PropertyChanged += (sender, e) =>
        {
            // Only Enabled changes matter here, because only they flip IsContinuousYawEnabled and
            // ShowContinuousYawLimitNotice.
            if (e.PropertyName != nameof(AxisLimit.Enabled))
                return;

            RaisePropertyChanged(this, nameof(ShowContinuousYawLimitNotice));
            Geometry?.MotionDevice?.RaiseGeometryChanged();
        };
    }

    public bool UnlimitedYaw
    {
        get => unlimitedYaw;
        set
        {
            if (unlimitedYaw == value) return;

            unlimitedYaw = value;
            // Notifies every value that depends on UnlimitedYaw before notifying the property
            // itself.
            SendPropertyChanged(nameof(CurrentAxisRangeHalfDegrees));
            SendPropertyChanged(nameof(IsContinuousYawEnabled));
            SendPropertyChanged(nameof(UnlimitedYaw));
            RaisePropertyChanged(this, nameof(ShowContinuousYawLimitNotice));
            // YawAxis reports a different travel and output mapping in unlimited mode, so the
            // device is told that the geometry changed.
            Geometry?.MotionDevice?.RaiseGeometryChanged();
        }
    }

    public double AxisRangeDegrees
    {
        get => axisRangeDegrees;
        set
        {
            if (axisRangeDegrees == value) return;

            // Clamped into the range 0.1 to 360; for example, 500 stores 360 and 0 stores 0.1.
            axisRangeDegrees = Math.Min(360, Math.Max(0.1, value));

            SendPropertyChanged(nameof(AxisRangeHalfDegrees));
            SendPropertyChanged(nameof(CurrentAxisRangeHalfDegrees));
            SendPropertyChanged(nameof(AxisRangeDegrees));
        }
    }

    [JsonIgnore]
    public double AxisRangeHalfDegrees => AxisRangeDegrees / 2;

    /// <summary>
    /// Gives 180 in unlimited mode regardless of AxisRangeDegrees, which matches
    /// YawAxis.GetMotionAxisMaxValue.
    /// </summary>
    [JsonIgnore]
    public double CurrentAxisRangeHalfDegrees => UnlimitedYaw ? 180 : AxisRangeHalfDegrees;

    /// <summary>
    /// True only when yaw is unlimited and the yaw limit is disabled.
    /// </summary>
    [JsonIgnore]
    public bool IsContinuousYawEnabled => UnlimitedYaw && !YawLimit.Enabled;

    [JsonIgnore]
    public bool ShowContinuousYawLimitNotice => UnlimitedYaw && YawLimit.Enabled;

    public UnlimitedYawOutputConvention UnlimitedYawOutputConvention
    {
        get => unlimitedYawOutputConvention;
        set
        {
            if (unlimitedYawOutputConvention == value) return;

            unlimitedYawOutputConvention = value;
            SendPropertyChanged(nameof(UnlimitedYawOutputConvention));
        }
    }

    public double ActuatorsSpikeFilterDegreesPerSecond
    {
        get => actuatorsSpikeFilterDegreesPerSecond;
        set
        {
            if (actuatorsSpikeFilterDegreesPerSecond == value) return;

            actuatorsSpikeFilterDegreesPerSecond = value;
            // TypicalTravelTime divides by this rate, so its text is refreshed whenever the rate
            // changes.
            SendPropertyChanged(nameof(TypicalTravelTime));
            SendPropertyChanged(nameof(ActuatorsSpikeFilterDegreesPerSecond));
        }
    }

    public AxisLimit YawLimit { get; }

    /// <summary>
    /// The three seat-to-pivot offsets become the motion compensation rotation center in
    /// YawAxis.Update.
    /// </summary>
    public double SeatToPivotLateralOffsetMm
    {
        get => seatToPivotLateralOffsetMm;
        set
        {
            if (seatToPivotLateralOffsetMm == value) return;
            seatToPivotLateralOffsetMm = value;
            SendPropertyChanged(nameof(SeatToPivotLateralOffsetMm));
        }
    }

    public double SeatToPivotForwardOffsetMm
    {
        get => seatToPivotForwardOffsetMm;
        set
        {
            if (seatToPivotForwardOffsetMm == value) return;
            seatToPivotForwardOffsetMm = value;
            SendPropertyChanged(nameof(SeatToPivotForwardOffsetMm));
        }
    }

    public double SeatToPivotVerticalOffsetMm
    {
        get => seatToPivotVerticalOffsetMm;
        set
        {
            if (seatToPivotVerticalOffsetMm == value) return;
            seatToPivotVerticalOffsetMm = value;
            SendPropertyChanged(nameof(SeatToPivotVerticalOffsetMm));
        }
    }

    /// <summary>
    /// With the default 180°/s, 360 / 180 gives 2.0s for one full turn.
    /// </summary>
    [JsonIgnore]
    public string TypicalTravelTime =>
        $"At {ActuatorsSpikeFilterDegreesPerSecond:0.#} degrees/s, one full turn takes {360 / ActuatorsSpikeFilterDegreesPerSecond:0.0}s.";

    public event EventHandler? AxisLimitingChanged;

    /// <summary>
    /// Raises the event that makes the constructor's handler reapply the geometry settings.
    /// </summary>
    public void InvokeAxisLimitingChanged() => AxisLimitingChanged?.Invoke(this, EventArgs.Empty);
}
