// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindow (outside library, not served): content shown
// inside a panel of its host window; Close takes it out of that panel.
using System.Windows.Controls;

namespace MahApps.Metro.SimpleChildWindow
{
    public class ChildWindow : ContentControl
    {
        public void Close(object closeResult = null)
        {
            (Parent as Panel)?.Children.Remove(this);
        }
    }
}
