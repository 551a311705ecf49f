using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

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

        public string ActionName { get; }

        public Action<PluginManager, string> ActionStart { get; }

        public Action<PluginManager, string> ActionEnd { get; }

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
