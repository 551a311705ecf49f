// Written for the control remapper: the status of the controller bridge output (its
// connection and firmware versions); no file declared it. Built from
// SimHubControllerRemapperBridgeOutput.
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class SimHubControllerRemapperBridgeMapping
    {
        [JsonIgnore] public ControllerStatus ControllerStatus { get; set; }

        [JsonIgnore] public string FWVersion { get; set; }

        [JsonIgnore] public string FWVersionLatest { get; set; }

        [JsonIgnore] public bool NewVersionAvailable { get; set; }
    }
}
