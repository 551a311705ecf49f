/*
 * Empty settings type for behaviors without options; DashControlBehavior skips serializing it, and
 * it never raises PropertyChanged.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces
{
    public class NoSettings : INotifyPropertyChanged, ISettingsBase
    {
        [JsonIgnore]
        public DashControlBehaviorBase LinkedBehavior { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
