/*
 * Offers three WPF horizontal alignments as property-grid drop-down choices, leaving out Stretch,
 * and builds a new collection on every call.
 */
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;

public class HorizontalAlignmentItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        var items = new ItemCollection();

        items.Add(HorizontalAlignment.Left);
        items.Add(HorizontalAlignment.Center);
        items.Add(HorizontalAlignment.Right);

        return items;
    }
}
