using System;
using System.ComponentModel;
using Newtonsoft.Json;
using SimHub.Plugins.UI;

namespace SimHub.Plugins
{
    /// <summary>
    /// Input mapping bound to the actions it triggers.
    /// </summary>
    public class DynamicAction : IAction, IInputMapping, INotifyPropertyChanged
    {
        /// <summary>
        /// Trigger as "Plugin.Action"
        /// </summary>
        private string trigger;

        /// <summary>
        /// Name of the Action this Action Triggers
        /// </summary>
        private string actionName;

        /// <summary>
        /// Action executed at press end
        /// </summary>
        private System.Action<PluginManager, string> actionEnd;

        /// <summary>
        /// Action executed at press start
        /// </summary>
        private System.Action<PluginManager, string> actionStart;

        /// <summary>
        /// Fallback Action if there's no other long-press or short-press associated actions
        /// </summary>
        private System.Action<PluginManager, string> pressFallback;
        
        /// <summary>
        /// Short Press, Long Press or both
        /// </summary>
        private PressType pressType = PressType.ShortAndLongPress;
        
        /// <summary>
        /// Creates a mapping for the given actions
        /// </summary>
        /// <param name="actionName">Name of the action</param>
        /// <param name="actionStart">The action to execute at press start</param>
        /// <param name="actionEnd">The action to execute at press end</param>
        /// <param name="pressFallback">The action to execute when no other press action applies</param>
        /// <param name="onChange">The action to execute after a trigger has been changed</param>
        /// <param name="afterTriggered">The action to execute after any of the actions has run</param>
        public DynamicAction(string actionName, System.Action<PluginManager, string> actionStart, System.Action<PluginManager, string> actionEnd, System.Action<PluginManager, String> pressFallback, Action onChange = null,Action afterTriggered=null)
        {
            this.ActionName = actionName;
            this.ActionEnd = Wrap(actionEnd);
            this.ActionStart = Wrap(actionStart);
            this.PressFallback = Wrap(pressFallback);
            OnChange = onChange;
            AfterTrigger = afterTriggered;
        }

        /// <summary>
        /// Returns null for a null action so a missing handler stays missing; otherwise the wrapper
        /// runs the action, then AfterTrigger.
        /// </summary>
        private Action<PluginManager, string> Wrap(Action<PluginManager, string> action)
        {
            if (action != null)
                return (p, s) =>
                {
                    action?.Invoke(p,s);
                    // AfterTrigger is read when the wrapper runs, not when it is built, so the
                    // constructor may assign it after wrapping.
                    AfterTrigger?.Invoke();
                };
            return null;
        }

        public string Trigger
        {
            get => trigger;
            set
            {
                // Ordinal comparison, so a change of case alone counts as a new trigger.
                if(string.Equals(trigger, value, StringComparison.Ordinal))
                    return;
                trigger = value;
                // The derived plugin and action names are announced first, then OnChange runs, and
                // Trigger itself is announced last.
                OnPropertyChanged(MetaData.TriggerPlugin);
                OnPropertyChanged(MetaData.TriggerAction);
                OnTriggerChanged();
                OnPropertyChanged(MetaData.Trigger);
            }
        }
        public void OnTriggerChanged()
        {
            OnChange?.Invoke();
        }

        /// <summary>
        /// Null and empty both mean no trigger is bound.
        /// </summary>
        public bool IsDefined() => !string.IsNullOrEmpty(Trigger);

        public PressType PressType
        {
            get => pressType;
            set
            {
                if (pressType == value)
                    return;
                pressType = value;
                OnPropertyChanged(MetaData.PressType);
            }
        }

        /// <summary>
        /// Keeps listeners out of binary serialization of the mapping.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Supplied through the constructor, not JSON; of these properties only Trigger and
        /// PressType are serialized.
        /// </summary>
        [JsonIgnore]
        public string ActionName
        {
            get => actionName;
            set
            {
                if(string.Equals(actionName, value, StringComparison.Ordinal))
                    return;
                actionName = value;
                OnPropertyChanged(MetaData.ActionName);
            }
        }

        [JsonIgnore]
        public Action<PluginManager, string> ActionEnd
        {
            get => actionEnd;
            set
            {
                // Delegates compare by target and method; each Wrap result is a new closure, so
                // assigning another wrapped action always notifies.
                if(Equals(actionEnd, value))
                    return;
                actionEnd = value;
                OnPropertyChanged(MetaData.ActionEnd);
            }
        }

        [JsonIgnore]
        public Action<PluginManager, string> ActionStart
        {
            get => actionStart;
            set
            {
                if(Equals(actionStart, value))
                    return;
                actionStart = value;
                OnPropertyChanged(MetaData.ActionStart);
            }
        }

        [JsonIgnore]
        public Action<PluginManager, string> PressFallback
        {
            get => pressFallback;
            set
            {
                if(Equals(pressFallback, value))
                    return;
                pressFallback = value;
                OnPropertyChanged(MetaData.PressFallback);
            }
        }
        
        [JsonIgnore]
        public Action OnChange { get; }
        
        [JsonIgnore]
        public Action AfterTrigger { get; }

        /// <summary>
        /// Splits at the first dot: "Plugin.Action" gives "Plugin", "A.B.C" gives "A".
        /// </summary>
        [JsonIgnore]
        public string TriggerPlugin => Trigger?.Substring(0, Math.Max(0, Trigger.IndexOf('.')));

        /// <summary>
        /// Everything after the first dot: "A.B.C" gives "B.C".
        /// </summary>
        [JsonIgnore]
        public string TriggerAction => Trigger?.Substring(Trigger.IndexOf('.') + 1);

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);

        /// <summary>
        /// Shared change arguments, one per property; each name must match its property.
        /// </summary>
        private static class MetaData
        {
            public static readonly PropertyChangedEventArgs Trigger = new PropertyChangedEventArgs(nameof(DynamicAction.Trigger));
            public static readonly PropertyChangedEventArgs TriggerPlugin = new PropertyChangedEventArgs(nameof(DynamicAction.TriggerPlugin));
            public static readonly PropertyChangedEventArgs TriggerAction = new PropertyChangedEventArgs(nameof(DynamicAction.TriggerAction));
            public static readonly PropertyChangedEventArgs PressType = new PropertyChangedEventArgs(nameof(DynamicAction.PressType));
            public static readonly PropertyChangedEventArgs ActionName = new PropertyChangedEventArgs(nameof(DynamicAction.ActionName));
            public static readonly PropertyChangedEventArgs ActionStart = new PropertyChangedEventArgs(nameof(DynamicAction.ActionStart));
            public static readonly PropertyChangedEventArgs ActionEnd = new PropertyChangedEventArgs(nameof(DynamicAction.ActionEnd));
            public static readonly PropertyChangedEventArgs PressFallback = new PropertyChangedEventArgs(nameof(DynamicAction.PressFallback));
        }
    }
}
