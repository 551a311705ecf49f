using System.Collections.Generic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public interface IDrawableItemContainer
    {
        IDrawableItemContainer ParentItem { get; }

        List<DrawableItem> GetSelectedItems(bool stopOnSelectedLayer);

        IEnumerable<DrawableItem> GetItems();

        int IndexOf(DrawableItem item);

        void AddItem(IGDashItem item);

        string Name { get; }
    }
}
