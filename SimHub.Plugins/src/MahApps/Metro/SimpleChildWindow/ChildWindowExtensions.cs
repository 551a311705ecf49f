/*
 * Extension that scales a child window to match the window hosting it. The scaling is deferred to
 * the child's Loaded event, when the hosting window can be found, and uses the scale that host
 * reports through IScaledWindow.
 */
using SimHub.Plugins.UI.Scaling;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.SimpleChildWindow
{
    public static class ChildWindowExtensions
    {
        public static void Scale(this ChildWindow childWindow)
        {
            childWindow.Loaded += (s, e) =>
            {
                var parentWindow = System.Windows.Window.GetWindow(childWindow) as IScaledWindow;
                // If no window contains the child, or the host is not an IScaledWindow, the child
                // keeps its unscaled layout.
                if (parentWindow != null)
                {
                    var scale = parentWindow.GetScale();
                    childWindow.LayoutTransform = new ScaleTransform(scale, scale);
                }
            };
        }
    }
}
