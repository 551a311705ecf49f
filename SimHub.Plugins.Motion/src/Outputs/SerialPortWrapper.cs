/*
 * Wraps a getter and setter for one string setting as a bindable Port property. It raises Port
 * changes when a value is set through it or when the source object reports a change to the watched
 * property name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SimHub.Plugins.Motion.Outputs;

public class SerialPortWrapper : INotifyPropertyChanged
{
    public SerialPortWrapper(Func<string> get, Action<string> set, string propertyName, string displayName, INotifyPropertyChanged source)
    {
        Get = get;
        Set = set;
        PropertyName = propertyName;
        Name = displayName;
        // The weak subscription keeps the source from holding this wrapper alive.
        WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(source, nameof(INotifyPropertyChanged.PropertyChanged), handler);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void handler(object? sender, PropertyChangedEventArgs e)
    {
        // Changes to other properties of the source are ignored.
        if (e.PropertyName == this.PropertyName)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Port)));
    }

    public string Port
    {
        get => Get();
        set
        {
            // Setting the current value again, compared by exact ordinal match, neither calls Set
            // nor raises an event.
            if (string.Equals(Port, value, StringComparison.Ordinal))
                return;

            Set(value);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Port)));
        }
    }

    Func<string> Get { get; }

    Action<string> Set { get; }

    public string PropertyName { get; }

    public string Name { get; }

}
