/*
 * Abstract container that adds nothing to ContainerItemBase, so it keeps the inherited IsGrouped
 * value of true.
 */
using Newtonsoft.Json;
using TaltaZa.WPF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public abstract class GroupBase : ContainerItemBase
    {
        protected GroupBase() : base() { }
    }
}
