using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace SimHub.Plugins
{
    /// <summary>
    /// An action that inputs are bound to from the plugin's own settings rather than from the
    /// global input mappings; each bound input is one of its triggers.
    /// </summary>
    public partial class DynamicButtonAction : IAction
    {
        public DynamicButtonAction(string actionName, Action<PluginManager, string> actionStart, Action<PluginManager, string> actionEnd = null, Action<PluginManager, string> pressFallback = null)
        {
            ActionName = actionName;
            ActionStart = actionStart;
            ActionEnd = actionEnd;
            PressFallback = pressFallback;
        }

        /// <summary>
        /// onChange runs when a trigger is added or removed, afterTriggered after any of the actions
        /// has run (as DynamicAction does); pressType is the press kind of the bound inputs.
        /// </summary>
        public DynamicButtonAction(string actionName, Action<PluginManager, string> actionStart, Action<PluginManager, string> actionEnd, Action<PluginManager, string> pressFallback,
            Action onChange, Action afterTriggered, bool isInput, PressType pressType, bool isAxis)
            : this(actionName, Wrap(actionStart, afterTriggered), Wrap(actionEnd, afterTriggered), Wrap(pressFallback, afterTriggered))
        {
            IsInput = isInput;
            PressType = pressType;
            IsAxis = isAxis;
            if (onChange != null)
                Triggers.CollectionChanged += (s, e) => onChange();
        }

        private static Action<PluginManager, string> Wrap(Action<PluginManager, string> action, Action afterTriggered)
        {
            if (action == null || afterTriggered == null)
                return action;
            return (p, s) =>
            {
                action(p, s);
                afterTriggered();
            };
        }

        public bool IsInput { get; }

        public PressType PressType { get; } = PressType.ShortAndLongPress;

        public bool IsAxis { get; }

        /// <summary>
        /// True when an input is bound to the action.
        /// </summary>
        public bool IsDefined() => GetTriggers().Any();

        public string ActionName { get; }

        [JsonIgnore]
        public Action<PluginManager, string> ActionStart { get; private set; }

        [JsonIgnore]
        public Action<PluginManager, string> ActionEnd { get; }

        [JsonIgnore]
        public Action<PluginManager, string> PressFallback { get; }

        public ObservableCollection<DynamicButtonActionTrigger> Triggers { get; set; } = new ObservableCollection<DynamicButtonActionTrigger>();

        public IEnumerable<DynamicButtonActionTrigger> GetTriggers()
        {
            return Triggers.Where(i => !string.IsNullOrEmpty(i.Trigger));
        }

        public void RemoveTrigger(DynamicButtonActionTrigger trigger)
        {
            Triggers.Remove(trigger);
        }
    }
}
