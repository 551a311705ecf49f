using System.Collections.Generic;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public interface IDashComponentCollection
    {
        IEnumerable<IGDashItem> GetChildrens();
        void Replace(IGDashItem oldItem, IGDashItem newItem);
    }
}
