/*
 * Lists clock format strings that a property-grid editor offers in a drop-down.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;

public class DateTimeFormatItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        var items = new ItemCollection();

        // HH counts hours 0–23, while the hh entries below count 1–12.
        items.Add("HH:mm:ss");
        items.Add("HH:mm");
        items.Add("hh:mm:ss");
        items.Add("hh:mm");

        return items;
    }
}
