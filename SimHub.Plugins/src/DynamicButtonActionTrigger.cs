/*
 * Stores an input binding string of the form "Plugin.Action" together with a press type, and
 * reports every change through INotifyPropertyChanged. Assigning a different Trigger notifies the
 * derived TriggerPlugin and TriggerAction, runs the OnChange callback, then notifies Trigger
 * itself. OnChange can be attached only from within this assembly. Json.NET skips the derived
 * names and the callback, so the serialized data is Trigger and PressType.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using System;

namespace SimHub.Plugins
{
  public class DynamicButtonActionTrigger : IInputMapping, INotifyPropertyChanged
  {
    private string _trigger;
    private Action _onChange;
    /// <summary>
    /// A new trigger accepts both short and long presses until PressType is set.
    /// </summary>
    private PressType _pressType = PressType.ShortAndLongPress;

    public string Trigger
    {
      get => this._trigger;
      set
      {
        // An unchanged value returns early, so OnChange fires only on a real change.
        if (string.Equals(this._trigger, value, StringComparison.Ordinal))
          return;
        this._trigger = value;
        // Derived names notify first, then OnChange, then Trigger itself.
        this.OnPropertyChanged(DynamicButtonActionTrigger.Args.TriggerPlugin);
        this.OnPropertyChanged(DynamicButtonActionTrigger.Args.TriggerAction);
        this.OnTriggerChanged();
        this.OnPropertyChanged(DynamicButtonActionTrigger.Args.Trigger);
      }
    }

    /// <summary>
    /// Public, so callers can run the callback without changing Trigger; it does nothing while
    /// OnChange is null.
    /// </summary>
    public void OnTriggerChanged()
    {
      this.OnChange?.Invoke();
    }

    /// <summary>
    /// Text before the first dot: "Plugin.Action" gives "Plugin", a trigger with no dot gives an
    /// empty string, and null stays null.
    /// </summary>
    [JsonIgnore]
    public string TriggerPlugin => this.Trigger == null ? null : this.Trigger.Substring(0, Math.Max(0, this.Trigger.IndexOf('.')));

    /// <summary>
    /// Text after the first dot; with no dot IndexOf returns -1, so the whole string comes back.
    /// </summary>
    [JsonIgnore]
    public string TriggerAction => this.Trigger?.Substring(this.Trigger.IndexOf('.') + 1);

    [JsonIgnore]
    public Action OnChange
    {
      get => this._onChange;
      // Only this assembly can attach the change callback; equal delegates are ignored.
      internal set
      {
        if (object.Equals(this._onChange, value))
          return;
        this._onChange = value;
        this.OnPropertyChanged(DynamicButtonActionTrigger.Args.OnChange);
      }
    }

    public PressType PressType
    {
      get => this._pressType;
      set
      {
        if (this._pressType == value)
          return;
        this._pressType = value;
        this.OnPropertyChanged(DynamicButtonActionTrigger.Args.PressType);
      }
    }

    /// <summary>
    /// Marking the backing field NonSerialized keeps subscribers out of binary serialization.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      this.PropertyChanged?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Shared static args; each name must match its property for bindings to refresh.
    /// </summary>
    private static class Args
    {
      public static readonly PropertyChangedEventArgs Trigger = new PropertyChangedEventArgs(nameof (Trigger));
      public static readonly PropertyChangedEventArgs TriggerPlugin = new PropertyChangedEventArgs(nameof (TriggerPlugin));
      public static readonly PropertyChangedEventArgs TriggerAction = new PropertyChangedEventArgs(nameof (TriggerAction));
      public static readonly PropertyChangedEventArgs OnChange = new PropertyChangedEventArgs(nameof (OnChange));
      public static readonly PropertyChangedEventArgs PressType = new PropertyChangedEventArgs(nameof (PressType));
    }
  }
}
