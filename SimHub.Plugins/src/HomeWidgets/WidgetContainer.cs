/*
 * Stores one home widget's source plugin type and id, together with its live WPF control and a
 * disconnected flag. Each setter stores the value and raises PropertyChanged only when the value
 * really differs, so bound views refresh only on real changes. The two string properties are the
 * ones Newtonsoft.Json writes; the control and the flag are runtime state.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace SimHub.Plugins.HomeWidgets;
/// <summary>
/// Container for individual home widget instances
/// </summary>
public class WidgetContainer : INotifyPropertyChanged
{
    // Use backing fields for properties that need change notification
    private string _pluginSourceType;
    private string _pluginSourceId;
    private Control _widgetControl;
    private bool _disconnected;

    public event PropertyChangedEventHandler PropertyChanged;

    public string PluginSourceType
    {
        get => _pluginSourceType;
        set
        {
            // The comparison is ordinal and case-sensitive, so "Abc" to "abc" counts as a change,
            // while null to null does not.
            if (!string.Equals(_pluginSourceType, value, StringComparison.Ordinal))
            {
                _pluginSourceType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PluginSourceType)));
            }
        }
    }

    public string PluginSourceId
    {
        get => _pluginSourceId;
        set
        {
            if (!string.Equals(_pluginSourceId, value, StringComparison.Ordinal))
            {
                _pluginSourceId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PluginSourceId)));
            }
        }
    }
    
    /// <summary>
    /// Not written to or read from JSON, so after deserialization this stays null until it is
    /// assigned.
    /// </summary>
    [JsonIgnore]
    public Control WidgetControl
    {
        get => _widgetControl;
        set
        {
            // Static object.Equals copes with null on either side, and assigning the same instance
            // again raises nothing.
            if (!Equals(_widgetControl, value))
            {
                _widgetControl = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(WidgetControl)));
            }
        }
    }
    
    [JsonIgnore]
    public bool Disconnected
    {
        get => _disconnected;
        set
        {
            if (_disconnected != value)
            {
                _disconnected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Disconnected)));
            }
        }
    }
    
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        // With no subscribers the event is null and nothing is invoked.
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
