/*
 * Event data that DynamicActionsButtonsPoll subscribers fill with DynamicButtonAction entries.
 * PluginManagerEvents.CollectDynamicAxis raises the poll and then reads the set, which keeps each
 * equal action only once.
 */
using System;
using System.Collections.Generic;
using TaltaZa.Extensions;

namespace SimHub.Plugins
{
    public class DynamicButtonActionPollEventArgs : EventArgs
    {
        internal HashSet<DynamicButtonAction> DynamicButtons { get; } = new HashSet<DynamicButtonAction>();

        public void AddButtons(IEnumerable<DynamicButtonAction> actions)
        {
            this.DynamicButtons.AddAll<DynamicButtonAction>(actions);
        }

        public void AddButton(DynamicButtonAction action)
        {
            this.DynamicButtons.Add(action);
        }
    }
}
