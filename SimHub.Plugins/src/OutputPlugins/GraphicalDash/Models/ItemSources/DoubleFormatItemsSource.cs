/*
 * Offers numeric format strings for a double as property-grid drop-down choices.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;

public class DoubleFormatItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        var items = new ItemCollection();

        // Each 0 after the point fixes one decimal place, so 3.14159 formatted with "0.00" gives
        // 3.14.
        items.Add("0");
        items.Add("0.0");
        items.Add("0.00");
        items.Add("0.000");

        return items;
    }
}
