/*
 * Dialog content for managing a dashboard's list of screens: adding, copying and deleting. The
 * dialog's own SelectedScreen dependency property tracks the current screen in the list. Adds and
 * copies run inside the EditorModel's undo group, and deletes go through Commands.RemoveScreen.
 * After each change the selection moves to the new screen, the copy or the first remaining screen,
 * and the list scrolls to it.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.UI;
using System.Linq;
using System.Windows;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardScreensEditor : SHDialogContentBase
    {
        public DashboardScreensEditor()
        {
            InitializeComponent();
            ShowOk = true;
        }
        public override string Title => "Dashboard screens";

        private void ScreenItemCopy_Click(object sender, RoutedEventArgs e)
        {
            using (this.GetDataContext<EditorModel>().UndoGroup())
            {
                // The clicked screen is cloned with JsonClone, and the clone is added as a new
                // screen.
                Screen newScreen = ((sender as FrameworkElement).DataContext as Screen).JsonClone<Screen>();
                this.GetDataContext<EditorModel>().Dashboard.AddScreen(newScreen);
                // After copying, the copy is selected.
                SelectedScreen = newScreen;
                lstScreens.ScrollIntoView(SelectedScreen);
            }
        }

        private void ScreenItemDelete_Click(object sender, RoutedEventArgs e)
        {
            this.GetDataContext<EditorModel>().Commands.RemoveScreen((sender as FrameworkElement).DataContext as Screen);
            // After a delete, the first remaining screen is selected, or null if none remain.
            SelectedScreen = this.GetDataContext<EditorModel>().Dashboard.Screens.FirstOrDefault();
            this.GetDataContext<EditorModel>().Dashboard.SelectedScreen = this.GetDataContext<EditorModel>().Dashboard.SelectedScreen;
            lstScreens.ScrollIntoView(SelectedScreen);
        }


        public Screen SelectedScreen
        {
            get { return (Screen)GetValue(SelectedScreenProperty); }
            set { SetValue(SelectedScreenProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedScreen.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedScreenProperty =
            DependencyProperty.Register("SelectedScreen", typeof(Screen), typeof(DashboardScreensEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedScreenChanged));

        /// <summary>
        /// Change callback for SelectedScreen, which binds two-way by default.
        /// </summary>
        private static void SelectedScreenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DashboardScreensEditor me = d as DashboardScreensEditor;
            // Setting the property here runs this callback again. The cycle ends because the
            // replacement is either non-null, or null when there are no screens, and assigning
            // null to a property that is already null raises no further change.
            if(me.SelectedScreen == null)
            {
                me.SelectedScreen = me.GetDataContext<EditorModel>().Dashboard.Screens.FirstOrDefault();
            }
        }

        private void btnAddScreen_Click(object sender, RoutedEventArgs e)
        {
            using (this.GetDataContext<EditorModel>().UndoGroup())
            {
                this.GetDataContext<EditorModel>().Dashboard.AddScreen();
            }
            // The last screen in Screens is taken as the one just added. Last throws if Screens is
            // empty.
            SelectedScreen = this.GetDataContext<EditorModel>().Dashboard.Screens.Last();
            lstScreens.ScrollIntoView(this.GetDataContext<EditorModel>().Dashboard.Screens.Last());
        }

        private void btnDeleteScreen_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the dialog's SelectedScreen, not a screen taken from the clicked element.
            this.GetDataContext<EditorModel>().Commands.RemoveScreen(SelectedScreen);
            SelectedScreen = this.GetDataContext<EditorModel>().Dashboard.Screens.FirstOrDefault();
            this.GetDataContext<EditorModel>().Dashboard.SelectedScreen = this.GetDataContext<EditorModel>().Dashboard.SelectedScreen;
            lstScreens.ScrollIntoView(SelectedScreen);
        }
    }
}
