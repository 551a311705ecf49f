// Written for the control remapper: the vJoy target of the output and its status; no
// file declared it. Built from RemapperVJoyOutput and ControlMapperPluginSettings.
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class VJoyMapping
    {
        private readonly ControlMapperPluginSettings settings;
        private int targetVJoyId = 1;

        public VJoyMapping(ControlMapperPluginSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// The vJoy device (1 to 16) that receives the output. Changing it refreshes the controller
        /// list, since the vJoy device SimHub drives is no longer offered as a source.
        /// </summary>
        public int TargetVJoyId
        {
            get => targetVJoyId;
            set
            {
                if (targetVJoyId == value)
                    return;
                targetVJoyId = value;
                settings?.UpdateControllerList();
            }
        }

        [JsonIgnore] public bool IsVJoyInstalled { get; set; }

        [JsonIgnore] public ControllerStatus ControllerStatus { get; set; }

        [JsonIgnore] public int ConfiguredButtons { get; set; }

        [JsonIgnore] public bool VJoyIsMissing { get; set; }

        [JsonIgnore] public bool VJoyIsBusy { get; set; }
    }
}
