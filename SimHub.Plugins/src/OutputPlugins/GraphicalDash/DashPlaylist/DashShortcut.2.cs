/*
 * Pairs a dashboard choice with a button action whose press raises ShortcutTriggered, so a bound
 * button can switch straight to that dashboard.
 */
using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist
{
    public class DashShortcut
    {
        public event EventHandler ShortcutTriggered;

        public DashShortcut()
        {
            // The callback ignores its arguments and raises the event with this shortcut as the
            // sender.
            Trigger = new DynamicButtonAction("DashShortcut", (p, s) => ShortcutTriggered?.Invoke(this, new EventArgs()), null, null, null, null, false, PressType.ShortAndLongPress, false);
        }

        public DynamicButtonAction Trigger { get; }

        public DashboardSelection DashboardSelection { get; set; } = new DashboardSelection();
    }
}
