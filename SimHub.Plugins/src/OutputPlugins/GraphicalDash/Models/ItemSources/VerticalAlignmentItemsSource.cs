/*
 * Offers three WPF vertical alignments as property-grid drop-down choices, leaving out Stretch,
 * and builds a new collection on every call.
 */
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models.ItemSources;

public class VerticalAlignmentItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        var items = new ItemCollection();

        items.Add(VerticalAlignment.Top);
        items.Add(VerticalAlignment.Center);
        items.Add(VerticalAlignment.Bottom);

        return items;
    }
}
