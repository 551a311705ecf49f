/*
 * Offers TimeSpan format strings as drop-down choices. Colons and dots are backslash-escaped
 * because TimeSpan custom formats accept them as literals only when escaped.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;

public class TimeSpanFormatItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        var items = new ItemCollection();

        items.Add(@"hh\:mm\:ss\.fff");
        items.Add(@"mm\:ss\.fff");
        items.Add(@"mm\:ss\.f");
        items.Add(@"m\:ss\.f");
        items.Add(@"mm\:ss");

        return items;
    }
}
