/*
 * Holds an on/off flag plus acceleration and velocity limits as settings, and raises
 * PropertyChanged with the property name whenever a setter receives a different value.
 */
using System.ComponentModel;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData;

public class ActuatorLag : INotifyPropertyChanged
{
    private bool _isEnabled;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled != value)
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }

    private double _acceleration;

    public double Acceleration
    {
        get => _acceleration;
        set
        {
            // Doubles are compared with !=, so assigning NaN raises the event on every set, while
            // 0 and -0 count as equal and raise nothing.
            if (_acceleration != value)
            {
                _acceleration = value;
                OnPropertyChanged(nameof(Acceleration));
            }
        }
    }

    private double _maxVelocity;

    public double MaxVelocity
    {
        get => _maxVelocity;
        set
        {
            if (_maxVelocity != value)
            {
                _maxVelocity = value;
                OnPropertyChanged(nameof(MaxVelocity));
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
