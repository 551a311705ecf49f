/*
 * Opens a WPF context menu below the clicked element and gives it that element's DataContext, so
 * its bindings resolve against the clicked item. The sender must be a FrameworkElement.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class DashboardMenuHelper
    {
        public static void OpenMenu(object sender, ContextMenu cm)
        {
            cm.DataContext = (sender as FrameworkElement).DataContext;
            cm.IsEnabled = true;
            cm.PlacementTarget = sender as UIElement;
            cm.Placement = PlacementMode.Bottom;
            cm.IsOpen = true;
        }
    }
}
