/*
 * Base for bindings that belong to a dashboard item, holding the owning dashboard and parent item,
 * both excluded from JSON, property browsing, WebIgnore output and child change listening.
 */
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using System.ComponentModel;
using System.Windows.Controls;
using TaltaZa.RecursiveChangeNotifier;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    public abstract class SubPropertyBindingBase : BindingBase
    {
        [ChildChangeListenerIgnore, JsonIgnore, Browsable(false), WebIgnore]
        public override Dashboard Owner { get; set; }

        [ChildChangeListenerIgnore, JsonIgnore, Browsable(false), WebIgnore]
        public IGDashItem ParentItem { get; set; }
    }
}
