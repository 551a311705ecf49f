/*
 * Holds six axis values and an override flag that views can bind to, each raising PropertyChanged
 * only on a real change. Every property is marked JsonIgnore, so Newtonsoft writes none of them
 * when the object is serialized. GetOverride packs the current axis values into a fresh
 * SixDofData.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData;

public class MotionCompensationOverride : INotifyPropertyChanged
{
    private bool _overrideMC;

    /// <summary>
    /// GetOverride does not read this flag; whether to use the override values is up to its
    /// callers.
    /// </summary>
    [JsonIgnore]
    public bool OverrideMc
    {
        get => _overrideMC;
        set
        {
            if (_overrideMC != value)
            {
                _overrideMC = value;
                OnPropertyChanged(nameof(OverrideMc));
            }
        }
    }

    private double _yaw;

    [JsonIgnore]
    public double Yaw
    {
        get => _yaw;
        set
        {
            // As with the other setters, != on doubles means that setting NaN repeats the event
            // each time, and switching between 0 and -0 raises nothing.
            if (_yaw != value)
            {
                _yaw = value;
                OnPropertyChanged(nameof(Yaw));
            }
        }
    }

    private double _pitch;

    [JsonIgnore]
    public double Pitch
    {
        get => _pitch;
        set
        {
            if (_pitch != value)
            {
                _pitch = value;
                OnPropertyChanged(nameof(Pitch));
            }
        }
    }

    private double _roll;

    [JsonIgnore]
    public double Roll
    {
        get => _roll;
        set
        {
            if (_roll != value)
            {
                _roll = value;
                OnPropertyChanged(nameof(Roll));
            }
        }
    }

    private double _sway;

    [JsonIgnore]
    public double Sway
    {
        get => _sway;
        set
        {
            if (_sway != value)
            {
                _sway = value;
                OnPropertyChanged(nameof(Sway));
            }
        }
    }

    private double _surge;

    [JsonIgnore]
    public double Surge
    {
        get => _surge;
        set
        {
            if (_surge != value)
            {
                _surge = value;
                OnPropertyChanged(nameof(Surge));
            }
        }
    }

    private double _heave;

    [JsonIgnore]
    public double Heave
    {
        get => _heave;
        set
        {
            if (_heave != value)
            {
                _heave = value;
                OnPropertyChanged(nameof(Heave));
            }
        }
    }

    /// <summary>
    /// Builds a new object on every call, so later changes to these properties don't alter a value
    /// already returned.
    /// </summary>
    internal SixDofData GetOverride()
    {
        return new SixDofData
        {
            yaw = Yaw,
            roll = Roll,
            pitch = Pitch,
            sway = Sway,
            surge = Surge,
            heave = Heave
        };
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
