/*
 * Child window used as a dialog host, which other code can shut at any time through ForceClose.
 */
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Dialog host for temporary dialogs
    /// </summary>
    public partial class SHDialogHost : ChildWindow, IDialogHost
    {
        public SHDialogHost()
        {
            InitializeComponent();
        }

        public void ForceClose()
        {
            // Closes the window and passes null as the close result value.
            Close(null);
        }
    }
}
