/*
 * Holds the sample extension's string value and its button action, raising PropertyChanged when
 * the value changes so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SimHub.Plugins.DataPlugins.ShakeItV3.UI;

namespace SimHub.Plugins.Devices.DevicesExtensionsDummy;

public class DummyExtensionSettings : INotifyPropertyChanged
{
    private string _value;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Value
    {
        get { return _value; }
        set
        {
            // Ordinal comparison treats "a" and "A" as different; an equal value returns early and
            // raises no event.
            if (string.Equals(_value, value, StringComparison.Ordinal)) return;
            _value = value;
            OnPropertyChanged();
        }
    }

    public DynamicButtonAction SetValueAction { get; } = new DynamicButtonAction("SetValue", PressType.ShortAndLongPress);

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // Copying the handler first keeps a concurrent unsubscribe from nulling it between the
        // check and the call.
        PropertyChangedEventHandler propertyChanged = PropertyChanged;
        if (propertyChanged == null) return;
        propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
