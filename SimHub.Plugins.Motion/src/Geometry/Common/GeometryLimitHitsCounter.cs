/*
 * Counts how often the stroke and angular spike limiters clip motion and how much frame time the
 * clipping covers. Limiter code calls the Add methods, which update the underscore-prefixed
 * accumulators without raising any event. UpdateUIData later copies those totals into the
 * notifying properties, so bound views refresh only when it is called. SetValues copies the same
 * totals into a GeometryResult. Reset zeroes only the accumulators.
 */
using System.ComponentModel;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Geometry.Common;

public class GeometryLimitHitsCounter : INotifyPropertyChanged
{
    private int _strokeSpikeLimiterHits;
    private double _strokeSpikeLimiterTime;
    private int _angularSpikeLimiterHits;
    private double _angularSpikeLimiterTime;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// These running totals change on every hit but never notify; the notifying properties below
    /// only follow them through UpdateUIData.
    /// </summary>
    public int _StrokeSpikeLimiterHits { get; private set; }
    public double _StrokeSpikeLimiterTime { get; private set; }
    public int _AngularSpikeLimiterHits { get; private set; }
    public double _AngularSpikeLimiterTime { get; private set; }

    /// <summary>
    /// Each setter raises PropertyChanged only when the value actually differs, so repeated UI
    /// updates with unchanged totals stay silent.
    /// </summary>
    public int StrokeSpikeLimiterHits
    {
        get => _strokeSpikeLimiterHits;
        private set
        {
            if (_strokeSpikeLimiterHits == value)
                return;
            _strokeSpikeLimiterHits = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StrokeSpikeLimiterHits)));
        }
    }

    public double StrokeSpikeLimiterTime
    {
        get => _strokeSpikeLimiterTime;
        private set
        {
            if (_strokeSpikeLimiterTime == value)
                return;
            _strokeSpikeLimiterTime = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StrokeSpikeLimiterTime)));
        }
    }

    public int AngularSpikeLimiterHits
    {
        get => _angularSpikeLimiterHits;
        private set
        {
            if (_angularSpikeLimiterHits == value)
                return;
            _angularSpikeLimiterHits = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AngularSpikeLimiterHits)));
        }
    }

    public double AngularSpikeLimiterTime
    {
        get => _angularSpikeLimiterTime;
        private set
        {
            if (_angularSpikeLimiterTime == value)
                return;
            _angularSpikeLimiterTime = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AngularSpikeLimiterTime)));
        }
    }

    /// <summary>
    /// These hold the last frame whose time was added, so time is counted once per frame rather
    /// than once per hit.
    /// </summary>
    private ITimeData _lastStrokeTimeData;
    private ITimeData _lastAngularTimeData;

    public void AddStrokeSpikeLimiterHit(ITimeData timeData)
    {
        _StrokeSpikeLimiterHits++;
        // Several actuators can hit the limit in the same frame; each adds a hit, but only the
        // first one with a new TimeMs adds that frame's clamped dt.
        if ((_lastStrokeTimeData?.TimeMs??0) != timeData.TimeMs)
        {
            _lastStrokeTimeData = timeData;
            _StrokeSpikeLimiterTime += timeData.ClampedDtSeconds;
        }
    }

    public void AddAngularLimiterHit(ITimeData timeData)
    {
        _AngularSpikeLimiterHits++;
        if ((_lastAngularTimeData?.TimeMs ?? 0) != timeData.TimeMs)
        {
            _lastAngularTimeData = timeData;
            _AngularSpikeLimiterTime += timeData.ClampedDtSeconds;
        }
    }

    public void UpdateUIData()
    {
        StrokeSpikeLimiterHits = _StrokeSpikeLimiterHits;
        StrokeSpikeLimiterTime = _StrokeSpikeLimiterTime;
        AngularSpikeLimiterHits = _AngularSpikeLimiterHits;
        AngularSpikeLimiterTime = _AngularSpikeLimiterTime;
    }

    /// <summary>
    /// Writes the raw accumulators rather than the UI properties, so the result is current even if
    /// UpdateUIData has not run.
    /// </summary>
    internal void SetValues(GeometryResult res)
    {
        res.AngularSpikeLimiterHits = _AngularSpikeLimiterHits;
        res.StrokeSpikeLimiterHits = _StrokeSpikeLimiterHits;
        res.AngularSpikeLimiterTime = _AngularSpikeLimiterTime;
        res.StrokeSpikeLimiterTime = _StrokeSpikeLimiterTime;
    }

    internal void Reset()
    {
        // The UI properties keep their old values until the next UpdateUIData call.
        _StrokeSpikeLimiterHits = 0;
        _StrokeSpikeLimiterTime = 0;
        _AngularSpikeLimiterHits = 0;
        _AngularSpikeLimiterTime = 0;
    }
}
