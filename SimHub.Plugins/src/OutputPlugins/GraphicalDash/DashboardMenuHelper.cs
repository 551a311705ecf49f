/*
 * Opens a context menu below the element that raised the event. The menu takes that element's
 * DataContext, read through a FrameworkElement cast, so its bindings resolve against the same
 * item.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DashboardMenuHelper
    {
        public static void OpenMenu(object sender, ContextMenu cm)
        {
            {
                cm.DataContext = (sender as System.Windows.FrameworkElement).DataContext;
                cm.IsEnabled = true;
                cm.PlacementTarget = sender as System.Windows.UIElement;
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                cm.IsOpen = true;
            }
        }
    }
}
