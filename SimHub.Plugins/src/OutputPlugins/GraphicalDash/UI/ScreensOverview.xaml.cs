/*
 * A user control that lists the dashboard's screens with per-screen delete, duplicate,
 * edit-properties and PNG export actions. Each handler gets its screen from the sender's
 * DataContext and the editor from this control's data context. The list's panel is captured when
 * it loads, and every later size change picks a horizontal or vertical layout with matching scroll
 * bars. Double-clicking a screen opens the same editor as the edit button.
 */
using System.Windows;
using System.Windows.Controls;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Interaction logic for ScreensOverview.xaml
    /// </summary>
    public partial class ScreensOverview : System.Windows.Controls.UserControl
    {

        public ScreensOverview()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Set only by containerLoaded, so ComputeRotation does nothing until the panel has loaded.
        /// </summary>
        StackPanel container;

        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            ComputeRotation();
        }

        private void delete_click(object sender, System.Windows.RoutedEventArgs e)
        {
            var screen = (sender as System.Windows.FrameworkElement).DataContext as Screen;
            var editor = this.GetDataContext<EditorModel>();
            // The last remaining screen is never deleted, and the click does nothing.
            if (editor.Dashboard.Screens.Count > 1)
            {
                editor.Commands.RemoveScreen(screen);
                var screenHost = this.GetDataContext<EditorModel>().Dashboard;
                // Assigns the selected screen to itself after the removal, which runs the setter
                // again for the current selection.
                screenHost.SelectedScreen = screenHost.SelectedScreen;
            }
        }

        private void duplicate_click(object sender, System.Windows.RoutedEventArgs e)
        {
            // One undo group, so adding, initialising and selecting the clone undo as a single
            // step.
            using (var gr = this.GetDataContext<EditorModel>().UndoGroup())
            {
                var screen = (sender as System.Windows.FrameworkElement).DataContext as Screen;
                // A JSON round trip gives a copy that is separate from the original screen.
                Screen clone = screen.JsonClone();
                this.GetDataContext<EditorModel>().Dashboard.AddScreen(clone);
                // Init runs after the add, so the clone is attached to the editor before it is
                // selected.
                this.GetDataContext<EditorModel>().Dashboard.Init(this.GetDataContext<EditorModel>(), true);
                this.GetDataContext<EditorModel>().Dashboard.SelectedScreen = clone;
            }
        }

        private void editProperties_click(object sender, System.Windows.RoutedEventArgs e)
        {
            var screen = (sender as System.Windows.FrameworkElement).DataContext as Screen;
            var editor = this.GetDataContext<EditorModel>();
            editor.ShowScreenEditor(this, screen);
        }

        private void containerLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            container = sender as StackPanel;
            ComputeRotation();
        }

        void ComputeRotation()
        {
            if (container == null)
                return;
            // Horizontal only when the control is wider than 500 and wider than it is tall. For
            // example, 800x600 is horizontal, while 450x300 and 600x900 are vertical.
            if (ActualWidth > 500 && ActualWidth > ActualHeight)
            {
                container.Orientation = System.Windows.Controls.Orientation.Horizontal;
                // Scrolling is allowed only along the axis the panel stacks on.
                ScrollViewer.SetVerticalScrollBarVisibility(lst, ScrollBarVisibility.Disabled);
                ScrollViewer.SetHorizontalScrollBarVisibility(lst, ScrollBarVisibility.Visible);
            }
            else
            {
                container.Orientation = System.Windows.Controls.Orientation.Vertical;
                ScrollViewer.SetVerticalScrollBarVisibility(lst, ScrollBarVisibility.Visible);
                ScrollViewer.SetHorizontalScrollBarVisibility(lst, ScrollBarVisibility.Disabled);
            }

        }

        private void exportScreenShot_click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "PNG file (*.png)|*.png";
            // ShowDialog returns a nullable bool, and null is treated as a cancel.
            if (dialog.ShowDialog() ?? false)
            {
                var screen = (sender as System.Windows.FrameworkElement).GetDataContext<Screen>();

                // Renders off-screen at the dashboard's base size, independent of how the screen
                // is shown on screen.
                var rendering = new DashHostRendering() { DataContext = screen.Owner.Editor, Width = screen.Owner.BaseWidth, Height = screen.Owner.BaseHeight, ShownScreen = screen };
                // The element is never added to a visual tree, so measure, arrange and layout must
                // be run by hand or it would capture with no size.
                rendering.Measure(new Size(screen.Owner.BaseWidth, screen.Owner.BaseHeight));
                rendering.Arrange(new Rect(new Size(screen.Owner.BaseWidth, screen.Owner.BaseHeight)));
                rendering.UpdateLayout();
                ImageCapturer.SaveToPng(rendering, dialog.FileName);

            }
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A ClickCount of 2 means a double-click, and single clicks are ignored.
            if (e.ClickCount == 2)
            {
                var screen = (sender as System.Windows.FrameworkElement).DataContext as Screen;
                var editor = this.GetDataContext<EditorModel>();
                editor.ShowScreenEditor(this, screen);
            }
        }
    }
}
