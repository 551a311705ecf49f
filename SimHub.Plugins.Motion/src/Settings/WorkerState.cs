/*
 * Holds live values from the motion worker for display. Each setter raises PropertyChanged only
 * when the value really changes, and most setters are internal to the plugin assembly.
 * MotionPluginSettings owns one instance and keeps it out of its JSON.
 */
namespace Simhub.Plugins.Motion.Settings;

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;

public class WorkerState : INotifyPropertyChanged
{
    private double _lastWorkerTimeInterval;
    private IMotionInputData _currentMotionInputData;
    private double _currentTLAngle;
    private bool _contactCountChanged;
    private double _currentSpeedLocal;
    private string _currentSpeedUnit;

    /// <summary>
    /// The only value here with a public setter; the others can be written only from within the
    /// assembly.
    /// </summary>
    public double LastWorkerTimeInterval
    {
        get => _lastWorkerTimeInterval;
        set
        {
            if (_lastWorkerTimeInterval == value)
            {
                return;
            }

            _lastWorkerTimeInterval = value;
            OnPropertyChanged(nameof(LastWorkerTimeInterval));
        }
    }

    /// <summary>
    /// Only this member is excluded from JSON within this class.
    /// </summary>
    [JsonIgnore]
    public IMotionInputData CurrentMotionInputData
    {
        get => _currentMotionInputData;
        set
        {
            // object.Equals uses the input type's own Equals, so a new input object counts as a
            // change unless that type overrides Equals to match by value.
            if (Equals(_currentMotionInputData, value))
            {
                return;
            }

            _currentMotionInputData = value;
            OnPropertyChanged(nameof(CurrentMotionInputData));
        }
    }

    public double CurrentTLAngle
    {
        get => _currentTLAngle;
        internal set
        {
            if (_currentTLAngle == value)
            {
                return;
            }

            _currentTLAngle = value;
            OnPropertyChanged(nameof(CurrentTLAngle));
        }
    }

    /// <summary>
    /// Setting true again while the value is already true raises no notification.
    /// </summary>
    public bool ContactCountChanged
    {
        get => _contactCountChanged;
        internal set
        {
            if (_contactCountChanged == value)
            {
                return;
            }

            _contactCountChanged = value;
            OnPropertyChanged(nameof(ContactCountChanged));
        }
    }

    public double CurrentSpeedLocal
    {
        get => _currentSpeedLocal;
        internal set
        {
            if (_currentSpeedLocal == value)
            {
                return;
            }

            _currentSpeedLocal = value;
            OnPropertyChanged(nameof(CurrentSpeedLocal));
        }
    }

    public string CurrentSpeedUnit
    {
        get => _currentSpeedUnit;
        internal set
        {
            // Ordinal comparison, so a change only in letter case of the unit still notifies.
            if (string.Equals(_currentSpeedUnit, value, StringComparison.Ordinal))
            {
                return;
            }

            _currentSpeedUnit = value;
            OnPropertyChanged(nameof(CurrentSpeedUnit));
        }
    }

    /// <summary>
    /// The attribute targets the event's backing field, keeping handlers out of serializers that
    /// honour NonSerialized.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
