/*
 * Settings contract: change notification plus a back-reference to the owning behavior that is
 * excluded from JSON.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces
{
    public interface ISettingsBase : System.ComponentModel.INotifyPropertyChanged
    {
        [Newtonsoft.Json.JsonIgnore]
        DashControlBehaviorBase LinkedBehavior { get; set; }
    }
}
