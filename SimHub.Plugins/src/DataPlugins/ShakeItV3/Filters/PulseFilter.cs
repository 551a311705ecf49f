/*
 * Turns positive input into a held pulse: while input is positive, the output is the peak seen
 * since the last reset times 100, and once input drops to zero or below, that level is kept for
 * Duration milliseconds plus whatever AdditionnalDuration returns, then resets to 0. The timing is
 * measured between GetOutput calls, so MaxValue and LastChange carry state from one call to the
 * next. In simulation it only outputs 100 or 0.
 */
using System;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Filters;

public class PulseFilter : FilterBase
{
    private int _duration = 50;
    /// <summary>
    /// Optional extra hold time in milliseconds, added to Duration on each check; it is not written
    /// to JSON.
    /// </summary>
    [JsonIgnore] public Func<double> AdditionnalDuration;

    DateTime LastChange;
    DateTime? FirstChange;
    double LastValue;

    protected override UserControl GetEditControl()
    {
        return new SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters.PulseFilter() {DataContext = this};
    }

    public int Duration
    {
        get => _duration;
        set
        {
            if (_duration == value)
                return;
            _duration = value;
            NotifyPropertyChanged(nameof(Duration));
        }
    }

    public override int GetTestDuration()
    {
        return Duration;
    }

    public override UserControl ResponseCurveEditor { get { return null; } }

    private double maxValue;
    [JsonIgnore]
    public double MaxValue
    {
        get => maxValue;
        private set
        {
            if (maxValue == value)
                return;
            maxValue = value;
            NotifyPropertyChanged(nameof(MaxValue));
        }
    }

    private bool showDurationWarn;
    [JsonIgnore]
    public bool ShowDurationWarn
    {
        get => showDurationWarn;
        set
        {
            if (showDurationWarn == value)
                return;
            showDurationWarn = value;
            NotifyPropertyChanged(nameof(ShowDurationWarn));
        }
    }

    public override double GetOutput(double input, bool simulation = false)
    {
        // Recomputed on every call from the game manager's update interval, so the flag follows
        // changes to the interval.
        ShowDurationWarn = PluginManager.Instance.GameManager.UpdateInterval > 20;
        if (!simulation)
        {
            if (input > 0)
            {
                FirstChange ??= DateTime.Now;
                if (input > LastValue)
                {
                    MaxValue = Math.Max(input, MaxValue);
                }
                // Each positive sample restarts the hold timer, so the hold counts from the last
                // positive input and not from the first.
                LastChange = DateTime.UtcNow;
                return MaxValue * 100d;
            }
            else
            {
                double sinceLastChange = (DateTime.UtcNow - LastChange).TotalMilliseconds;

                // For example, with Duration 50 and an extra 30, the peak is held until 80 ms
                // after the last positive sample.
                if (sinceLastChange < Duration + (AdditionnalDuration?.Invoke() ?? 0))
                {
                    return MaxValue * 100;
                }
                else
                {
                    FirstChange = null;
                    // Resetting the peak means the next pulse starts from its own input and not
                    // from an earlier larger one.
                    MaxValue = 0;
                    return 0;
                }
            }
        }
        else
        {
            // Simulation bypasses the timers and the stored peak, so testing leaves the live state
            // untouched.
            return input > 0 ? 100 : 0;
        }
    }

}
