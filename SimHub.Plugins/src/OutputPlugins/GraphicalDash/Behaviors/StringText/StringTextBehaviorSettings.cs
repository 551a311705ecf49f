/*
 * Settings for plain text behaviors, holding only a back-reference to a linked behavior that is
 * kept out of JSON. Changing the reference raises PropertyChanged, and assigning the same
 * reference again raises nothing.
 */
using PropertyChanged;
using SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText;

public class StringTextBehaviorSettings : INotifyPropertyChanged, ISettingsBase
{
    public event PropertyChangedEventHandler PropertyChanged;

    private DashControlBehaviorBase _linkedBehavior;

    [JsonIgnore]
    public DashControlBehaviorBase LinkedBehavior
    {
        get => _linkedBehavior;
        set
        {
            // object.Equals treats two nulls as equal, so clearing an already empty link is a
            // no-op.
            if (Equals(_linkedBehavior, value))
            {
                return;
            }
            _linkedBehavior = value;
            OnPropertyChanged(nameof(this.LinkedBehavior));
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
