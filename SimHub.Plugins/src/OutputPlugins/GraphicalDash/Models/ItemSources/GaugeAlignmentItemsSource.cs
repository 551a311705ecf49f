/*
 * Offers the three GaugeAlignment values, in this order, as property-grid drop-down choices,
 * building a new collection on every call.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;

public class GaugeAlignmentItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        var items = new ItemCollection();

        items.Add(GaugeAlignment.LeftOrBottom);
        items.Add(GaugeAlignment.Center);
        items.Add(GaugeAlignment.RightOrTop);

        return items;
    }
}
