// Written for the Nextion plugin: the window that a display's settings open over its
// template mapping (DataContext: the NextionMapping); its designed content is not in the repo, so it
// is the plainest window: the mapping's pages.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SimHub.Plugins.OutputPlugins.Nextion.Editor
{
    public class EditorWindow : Window
    {
        public EditorWindow()
        {
            Title = "Nextion template mapping";
            var pages = new ListBox { DisplayMemberPath = "PageName" };
            pages.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Pages"));
            Content = pages;
        }
    }
}
