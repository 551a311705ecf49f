/*
 * Pairs a named button action with the dashboard selection it should switch to; invoking the
 * action raises ShortcutTriggered.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    public class DashShortcut
    {
        public event EventHandler ShortcutTriggered;

        public DashShortcut()
        {
            // The callback ignores both of its arguments and only raises the event.
            Trigger = new DynamicButtonAction(
                "DashShortcut",
                (p, s) =>
                {
                    ShortcutTriggered?.Invoke(this, new System.EventArgs());
                },
                null, null);
        }

        public DynamicButtonAction Trigger { get; }
        public DashboardSelection DashboardSelection { get; set; } = new DashboardSelection();
    }
}
