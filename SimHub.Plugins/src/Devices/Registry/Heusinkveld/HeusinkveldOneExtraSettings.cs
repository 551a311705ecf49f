/*
 * Holds one bindable option, the high-brightness unlock, and raises PropertyChanged only when its
 * value actually changes.
 */
using System;
using System.ComponentModel;

namespace SimHub.Plugins.Devices.Registry.Heusinkveld;
public class HeusinkveldOneExtraSettings : INotifyPropertyChanged
{
    private bool _unlockHighBrightness;
    public bool UnlockHighBrightness
    {
        get => _unlockHighBrightness;
        set
        {
            if (_unlockHighBrightness == value)
                return;
            _unlockHighBrightness = value;
            OnPropertyChanged(nameof(UnlockHighBrightness));
        }
    }

    /// <summary>
    /// The field target puts NonSerialized on the event's backing field, so subscribers are not
    /// serialized with the settings.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
