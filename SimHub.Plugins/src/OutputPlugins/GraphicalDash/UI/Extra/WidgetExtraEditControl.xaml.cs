/*
 * A user control bound to a WidgetItem. Its button opens the dashboard file that the widget
 * references as the workspace's active document.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Dock;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.IO;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI.Extra
{
    /// <summary>
    /// Interaction logic for WidgetExtraEditControl.xaml
    /// </summary>
    public partial class WidgetExtraEditControl : System.Windows.Controls.UserControl
    {
        public WidgetExtraEditControl()
        {
            InitializeComponent();
        }

        private void btnOpenComponentItem_click(object sender, RoutedEventArgs e)
        {
            var fileName = WidgetItem.FileName;
            // Widgets with no file name do nothing.
            if (string.IsNullOrEmpty(fileName))
                return;
            // Resolves the name against the folder of the dashboard being edited. For example,
            // "parts\w" next to "C:\dash\main" becomes "C:\dash\parts\w". An absolute name is kept
            // as it is, and FullName normalizes any ".." segments.
            fileName = new FileInfo(Path.Combine(Path.GetDirectoryName(WidgetItem.Owner.Editor.FileName), fileName)).FullName;
            // If the file is missing, the click does nothing and shows no message.
            if(File.Exists(fileName))
            {
                Workspace.This.ActiveDocument = Workspace.This.Open(EditorModel.LoadFromFile(fileName));
            }

        }

        public WidgetItem WidgetItem
        {
            get { return (WidgetItem)GetValue(WidgetItemProperty); }
            set { SetValue(WidgetItemProperty, value); }
        }
        public static readonly DependencyProperty WidgetItemProperty =
            DependencyProperty.Register("WidgetItem", typeof(WidgetItem), typeof(WidgetExtraEditControl), new PropertyMetadata(null));
    }
}
