using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Holds drawable items in order, so IndexOf gives a position within GetItems.
    /// </summary>
    public interface IDrawableItemContainer
    {
        /// <summary>
        /// Nullable when using TemplatedDash !
        /// </summary>
        IDrawableItemContainer ParentItem { get; }

        /// <summary>
        /// When using TemaptedDash Name can be null !!!
        /// </summary>
        string Name { get; }

        /// <summary>
        /// When stopOnSelectedLayer is true, the search stops at a selected layer instead of
        /// descending into it.
        /// </summary>
        List<DrawableItem> GetSelectedItems(bool stopOnSelectedLayer);


        IEnumerable<DrawableItem> GetItems();

        int IndexOf(DrawableItem item);

        /// <summary>
        /// Takes the broader IGDashItem type, not DrawableItem.
        /// </summary>
        void AddItem(IGDashItem item);
    }
}
