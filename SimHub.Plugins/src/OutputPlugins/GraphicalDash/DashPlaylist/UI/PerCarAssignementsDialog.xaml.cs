/*
 * Dialog content for per-car dashboard assignments, built on the shared SHDialogContentBase. Each
 * constructor loads the layout defined in the matching XAML.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist.UI
{
    /// <summary>
    /// Logique d'interaction pour PerCarAssignementsDialog.xaml
    /// </summary>
    public partial class PerCarAssignementsDialog : SHDialogContentBase
    {
        public PerCarAssignementsDialog()
        {
            InitializeComponent();            
        }

        public PerCarAssignementsDialog(GameDashPlaylist gameDashPlaylist)
        {
            InitializeComponent();            
        }
    }
}
