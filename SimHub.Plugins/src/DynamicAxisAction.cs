/*
 * Holds one named axis binding. Trigger names the source as text split at its first dot, PressType
 * records the press mode, and axisUpdated holds the callback that gets the PluginManager and two
 * doubles. Each setter ignores an unchanged value and otherwise raises PropertyChanged with cached
 * arguments. Changing Trigger also runs the OnChange callback given at construction. Only Trigger
 * and PressType are written to JSON, since the other public properties carry JsonIgnore.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using System;

namespace SimHub.Plugins
{
  public class DynamicAxisAction : INotifyPropertyChanged
  {
    private string _trigger;
    /// <summary>
    /// New instances default to ShortAndLongPress until PressType is set.
    /// </summary>
    private PressType _pressType = PressType.ShortAndLongPress;
    private string _actionName;
    private Action<PluginManager, double, double> _axisUpdated;

    /// <summary>
    /// The setters run here before any handler can subscribe, so no PropertyChanged is raised;
    /// onChange may be null.
    /// </summary>
    public DynamicAxisAction(string actionName, Action<PluginManager, double, double> axisUpdated, Action onChange = null)
    {
      this.ActionName = actionName;
      this.axisUpdated = axisUpdated;
      this.OnChange = onChange;
    }

    public string Trigger
    {
      get => this._trigger;
      set
      {
        // Ordinal comparison means a value that differs only in letter case still counts as a
        // change.
        if (string.Equals(this._trigger, value, StringComparison.Ordinal))
          return;
        this._trigger = value;
        // The derived names are raised first, then OnChange runs, and Trigger itself is announced
        // last.
        this.OnPropertyChanged(DynamicAxisAction.Args.TriggerPlugin);
        this.OnPropertyChanged(DynamicAxisAction.Args.TriggerAxis);
        this.OnTriggerChanged();
        this.OnPropertyChanged(DynamicAxisAction.Args.Trigger);
      }
    }

    public void OnTriggerChanged()
    {
      this.OnChange?.Invoke();
    }

    /// <summary>
    /// Both a null trigger and an empty one count as undefined.
    /// </summary>
    public bool IsDefined() => !string.IsNullOrEmpty(this.Trigger);

    public PressType PressType
    {
      get => this._pressType;
      set
      {
        if (this._pressType == value)
          return;
        this._pressType = value;
        this.OnPropertyChanged(DynamicAxisAction.Args.PressType);
      }
    }

    [JsonIgnore]
    public string ActionName
    {
      get => this._actionName;
      set
      {
        if (string.Equals(this._actionName, value, StringComparison.Ordinal))
          return;
        this._actionName = value;
        this.OnPropertyChanged(DynamicAxisAction.Args.ActionName);
      }
    }

    [JsonIgnore]
    public Action<PluginManager, double, double> axisUpdated
    {
      get => this._axisUpdated;
      set
      {
        // Delegate equality compares target and method, so assigning an equal delegate raises
        // nothing.
        if (object.Equals(this._axisUpdated, value))
          return;
        this._axisUpdated = value;
        this.OnPropertyChanged(DynamicAxisAction.Args.axisUpdated);
      }
    }

    [JsonIgnore]
    public Action OnChange { get; }

    [JsonIgnore]
    public Action AfterTrigger { get; }

    /// <summary>
    /// A trigger with no dot gives an empty string; "Plugin.Axis" gives
    /// "Plugin".
    /// </summary>
    [JsonIgnore]
    public string TriggerPlugin => this.Trigger?.Substring(0, Math.Max(0, this.Trigger.IndexOf('.')));

    /// <summary>
    /// The result starts after the first dot, so "Plugin.Axis" gives "Axis". With no dot, IndexOf
    /// returns -1, the start becomes 0, and the whole trigger comes back. A null trigger gives
    /// null.
    /// </summary>
    [JsonIgnore]
    public string TriggerAxis => this.Trigger?.Substring(this.Trigger.IndexOf('.') + 1);

    /// <summary>
    /// NonSerialized on the backing field keeps subscribers out of binary serialization.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      this.PropertyChanged?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// One shared PropertyChangedEventArgs per property, so raising an event allocates nothing.
    /// </summary>
    private static class Args
    {
      public static readonly PropertyChangedEventArgs Trigger = new PropertyChangedEventArgs(nameof (Trigger));
      public static readonly PropertyChangedEventArgs TriggerPlugin = new PropertyChangedEventArgs(nameof (TriggerPlugin));
      public static readonly PropertyChangedEventArgs TriggerAxis = new PropertyChangedEventArgs(nameof (TriggerAxis));
      public static readonly PropertyChangedEventArgs PressType = new PropertyChangedEventArgs(nameof (PressType));
      public static readonly PropertyChangedEventArgs ActionName = new PropertyChangedEventArgs(nameof (ActionName));
      public static readonly PropertyChangedEventArgs axisUpdated = new PropertyChangedEventArgs(nameof (axisUpdated));
    }
  }
}
