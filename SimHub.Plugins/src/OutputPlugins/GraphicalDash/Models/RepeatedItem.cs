/*
 * Describes one repeated dashboard entry: the item, the margin applied to it, and a context
 * carrying its repeat index.
 */
using PropertyChanged;
using System.Windows;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public class RepeatContext
    {
        public int RepeatIndex { get; set; }
    }

    [AddINotifyPropertyChangedInterface]
    public class RepeatedItem
    {
        public Thickness Margin { get; set; }
        public IGDashItem Item { get; set; }
        public RepeatContext Context { get; set; }
    }
}
