using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Shows the text of a help file of the Help folder (a component's HelpPath), over its owner window.
    /// </summary>
    public class HelpWindow : Window
    {
        public HelpWindow(string helpPath, Window owner)
        {
            Owner = owner;
            Title = "Help";
            Width = 600;
            Height = 500;
            var path = Path.Combine("Help", helpPath ?? "");
            Content = new TextBox
            {
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Text = File.Exists(path) ? File.ReadAllText(path) : "No help file: " + path
            };
        }
    }
}
