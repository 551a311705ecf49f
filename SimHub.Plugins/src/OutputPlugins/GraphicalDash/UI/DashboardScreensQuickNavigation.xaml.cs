/*
 * Small bar for stepping the editor through the dashboard's screens and for opening the screen
 * editor. Next and Previous are applied to Screens relative to Dashboard.SelectedScreen, and a
 * null result leaves the current screen selected.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardScreensQuickNavigation : UserControl
    {
        public DashboardScreensQuickNavigation()
        {
            InitializeComponent();
        }
        private EditorModel Model => this.GetDataContext<EditorModel>();
        private void nextScreen_Click(object sender, RoutedEventArgs e)
        {

            Screen nextScreen = Model.Dashboard.Screens.Next(Model.Dashboard.SelectedScreen);
            if (nextScreen != null)
            {
                Model.Dashboard.SelectedScreen = nextScreen;
            }
        }
        private void previousScreen_Click(object sender, RoutedEventArgs e)
        {

            Screen prevScreen = Model.Dashboard.Screens.Previous(Model.Dashboard.SelectedScreen);
            if (prevScreen != null)
            {
                Model.Dashboard.SelectedScreen = prevScreen;
            }
        }

        private void showScreenProperties_Click(object sender, RoutedEventArgs e)
        {
            // Opens the screen editor, passing this control and null.
            Model.ShowScreenEditor(this, null);
        }
    }
}
