using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The editor of an item's font name (a string property marked with it): a list of the fonts the
    /// dashboards can use.
    /// </summary>
    public class DashFontEditor : ComboBox
    {
        public DashFontEditor()
        {
            ItemsSource = FontHelper.FontFamilies.Keys.OrderBy(i => i).ToList();
        }
    }
}
