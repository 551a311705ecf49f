using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Models that contain child items use thi interface ensuring that the Global Search engine will scan childs.
    /// This allow us to avoid to use reflection to get child items.
    /// </summary>
    public interface IDashComponentCollection
    {
        /// <summary>
        /// Direct children only; callers recurse for deeper levels.
        /// </summary>
        IEnumerable<IGDashItem> GetChildrens();

        /// <summary>
        /// Replace old item by the new one in place
        /// </summary>
        void Replace(IGDashItem oldItem, IGDashItem newItem);
    }
}
