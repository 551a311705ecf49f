/*
 * Holds the surge axis settings and raises property change notifications for each setter, so bound
 * views stay in sync. Each setter returns early when the value is unchanged, so no notification is
 * sent in that case. Changing ActuatorStroke or ActuatorsSpikeFilterMmPerSecond also notifies the
 * read-only value derived from it. The two AxisLimit objects are built with this settings object,
 * and any raise of AxisLimitingChanged reapplies the settings on Geometry through the handler
 * subscribed in the constructor.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry.AxisLimiting;
using System;
using System.ComponentModel;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge;

public class SurgeAxisSettings : GeometrySettingsBase, IAxisLimitingSettings
{
    private double accelerationCenteredValue = 150;
    private double range = 500;
    private bool surgeBoundsEasing = true;
    private bool surgeIsInverted = true;
    private bool reverseMigrated = true;
    private bool surgeIsRotatingWithPlatform = true;

    public SurgeAxisSettings()
    {
        // Subscribed once at construction, so every InvokeAxisLimitingChanged call reapplies the
        // settings; when Geometry is null the handler does nothing.
        AxisLimitingChanged += (_, _) => Geometry?.ApplySettings();

        // Both limits start at 70 and receive this settings object in their constructor.
        RearSurgeLimit = new AxisLimit(this) { Limit = 70 };
        FrontSurgeLimit = new AxisLimit(this) { Limit = 70 };
    }

    public AxisLimit FrontSurgeLimit { get; }
    public AxisLimit RearSurgeLimit { get; }

    public double ActuatorStroke
    {
        get => accelerationCenteredValue;
        set
        {
            if (accelerationCenteredValue == value) return;

            accelerationCenteredValue = value;
            // The derived half value is notified first, then the stored value.
            SendPropertyChanged(nameof(ActuatorStrokeHalf));
            SendPropertyChanged(nameof(ActuatorStroke));
        }
    }

    /// <summary>
    /// Derived from ActuatorStroke and not serialized; the default 150 gives 75.
    /// </summary>
    [JsonIgnore]
    public double ActuatorStrokeHalf => ActuatorStroke / 2;

    public double ActuatorsSpikeFilterMmPerSecond
    {
        get => range;
        set
        {
            if (range == value) return;

            range = value;
            // TypicalTimeRearFront divides by this rate, so its text must be refreshed whenever
            // the rate changes.
            SendPropertyChanged(nameof(TypicalTimeRearFront));
            SendPropertyChanged(nameof(ActuatorsSpikeFilterMmPerSecond));
        }
    }

    public bool BoundsEasing
    {
        get => surgeBoundsEasing;
        set
        {
            if (surgeBoundsEasing.Equals(value)) return;

            surgeBoundsEasing = value;
            SendPropertyChanged(nameof(BoundsEasing));
        }
    }

    [Obsolete("Use per effects settings instead instead")]
    public bool Reverse
    {
        get => surgeIsInverted;
        set
        {
            if (surgeIsInverted.Equals(value)) return;

            surgeIsInverted = value;
            SendPropertyChanged(nameof(Reverse));
        }
    }

    /// <summary>
    /// With Populate, a JSON file that has no ReverseMigrated entry is read as false, the
    /// DefaultValue, even though a newly constructed object starts at true.
    /// </summary>
    [DefaultValue(false)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool ReverseMigrated
    {
        get => reverseMigrated;
        set
        {
            if (reverseMigrated.Equals(value)) return;

            reverseMigrated = value;
            SendPropertyChanged(nameof(ReverseMigrated));
        }
    }

    public bool SurgeIsRotatingWithPlatform
    {
        get => surgeIsRotatingWithPlatform;
        set
        {
            if (surgeIsRotatingWithPlatform.Equals(value)) return;

            surgeIsRotatingWithPlatform = value;
            SendPropertyChanged(nameof(SurgeIsRotatingWithPlatform));
        }
    }

    [JsonIgnore]
    public string TypicalTimeRearFront
    {
        get
        {
            // Worked example: with the default 500 mm/s, 150 / 500 = 0.3, so the text reads 0.3s.
            var lyneStrokeMm = 150d;
            var forFrontRearSeconds = lyneStrokeMm / ActuatorsSpikeFilterMmPerSecond;
            return $"On a platform using {lyneStrokeMm}mm surge actuators, this means it will take {forFrontRearSeconds:0.0}s to complete the travel from the full backward to the full front position.";
        }
    }

    public event EventHandler? AxisLimitingChanged;

    /// <summary>
    /// Raises the event with this object as sender, which runs the ApplySettings handler wired in
    /// the constructor.
    /// </summary>
    public void InvokeAxisLimitingChanged() => AxisLimitingChanged?.Invoke(this, new EventArgs());
}
