// Stand-in for AvalonDock's AvalonDock.Controls.LayoutFloatingWindowControl (outside library, not served):
// the window that holds a pane floated out of a DockingManager.
using System.Windows;

namespace AvalonDock.Controls
{
    public class LayoutFloatingWindowControl : Window
    {
        public LayoutFloatingWindowControl()
        {
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.ToolWindow;
        }
    }
}
